using UnityEngine;
using System.Collections;

/// <summary>
/// Loads GameScene asynchronously, or directly when a library export finishes before that load starts.
/// </summary>
public class GameSceneLoading : MonoBehaviour {
	AsyncOperation async;
		
	void OnEnable()
	{
		// Subscribed only while enabled, so a disabled loader never reacts to exports.
		MediaPlayerManager.exportedFileFromLibraryEvent2 += fileWasExportedFromLibrary;
	}
	
	void OnDisable()
	{
		MediaPlayerManager.exportedFileFromLibraryEvent2 -= fileWasExportedFromLibrary;
	}

	// Use this for initialization
	void Start () {
		StartCoroutine(LoadLevelAsync());
	}
	
	void Update()
	{
		// when doing "async" operations, you can see the progress as follows
        Debug.Log("Loading progress: " + async.progress);
	}
	
	 IEnumerator LoadLevelAsync()
	{
        // Start an asynchronous operation to load the game scene.
        async = Application.LoadLevelAsync("GameScene");
 
        // When level has loaded, this coroutine will resume
        yield return async;
        Debug.Log("Loading complete");
    }
	
	void fileWasExportedFromLibrary(string info)
	{
		Debug.Log(info);
		// Synchronous load on export, only while no async load has started; one that has loads GameScene itself.
		if (async == null) Application.LoadLevel("GameScene");
	}
}
