/*
 * Round-trips a string, an int and a float through EncryptedPlayerPrefs and logs each value read
 * back.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class test : MonoBehaviour {
    void Start() {
        // The key list is assigned before any read or write.
        EncryptedPlayerPrefs.keys = new string[] {"KEY_PLACEHOLDER_1", "KEY_PLACEHOLDER_2", "KEY_PLACEHOLDER_3", "KEY_PLACEHOLDER_4", "KEY_PLACEHOLDER_5"};
		
		EncryptedPlayerPrefs.SetString("test_string", "Hello World");
		Debug.Log(EncryptedPlayerPrefs.GetString("test_string", "default"));
		
		EncryptedPlayerPrefs.SetInt("test_int", 500);
		Debug.Log(EncryptedPlayerPrefs.GetInt("test_int", -1));
		
		EncryptedPlayerPrefs.SetFloat("test_float", 500.457f);
		Debug.Log(EncryptedPlayerPrefs.GetFloat("test_float", -1.0f));
		// This key is never written in this method, so the call tests the fallback path.
		Debug.Log(EncryptedPlayerPrefs.GetFloat("test_float1", 1.0f));
    }
}
