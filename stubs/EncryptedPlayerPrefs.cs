// Stand-in for the EncryptedPlayerPrefs helper: PlayerPrefs values kept with a check, a hash of
// the type, the value and one of the keys (its index stored beside it); a value whose check
// doesn't match reads as missing.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs {
	public static string[] keys;

	static string Hash (string type, string text, int k) {
		return System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(type + text + keys[k])));
	}

	static void SaveCheck (string key, string type, string text) {
		int k = Random.Range(0, keys.Length);
		PlayerPrefs.SetString(key + "_h", Hash(type, text, k));
		PlayerPrefs.SetInt(key + "_k", k);
	}

	static bool Valid (string key, string type, string text) {
		int k = PlayerPrefs.GetInt(key + "_k", -1);
		return PlayerPrefs.HasKey(key) && k >= 0 && k < keys.Length && PlayerPrefs.GetString(key + "_h") == Hash(type, text, k);
	}

	public static void SetInt (string key, int value) {
		PlayerPrefs.SetInt(key, value);
		SaveCheck(key, "int", value.ToString(CultureInfo.InvariantCulture));
	}

	public static int GetInt (string key, int defaultValue = 0) {
		int value = PlayerPrefs.GetInt(key);
		return Valid(key, "int", value.ToString(CultureInfo.InvariantCulture)) ? value : defaultValue;
	}

	public static void SetFloat (string key, float value) {
		PlayerPrefs.SetFloat(key, value);
		SaveCheck(key, "float", value.ToString(CultureInfo.InvariantCulture));
	}

	public static float GetFloat (string key, float defaultValue) {
		float value = PlayerPrefs.GetFloat(key);
		return Valid(key, "float", value.ToString(CultureInfo.InvariantCulture)) ? value : defaultValue;
	}

	public static void SetString (string key, string value) {
		PlayerPrefs.SetString(key, value);
		SaveCheck(key, "string", value);
	}

	public static string GetString (string key, string defaultValue) {
		string value = PlayerPrefs.GetString(key);
		return Valid(key, "string", value) ? value : defaultValue;
	}
}
