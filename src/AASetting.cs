using UnityEngine;

public class AASetting : MonoBehaviour {
	// Use this for initialization
	void Awake () {
		// High cap so the frame rate is limited by the device rather than this setting.
		Application.targetFrameRate = 300;
		
		AutoDetectAA();
	}
	
	void AutoDetectAA()
	{
		// Four or more cores get 2x MSAA; anything else gets none.
		if(SystemInfo.processorCount >= 4) //mid+ spec in ipad standard
		{
			QualitySettings.antiAliasing = 2;
		}
		else
		{
			QualitySettings.antiAliasing = 0; //No MSAA
		}
		
		Debug.Log("AA setting: "+QualitySettings.antiAliasing);
	}
}
