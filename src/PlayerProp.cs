/*
 * A plain serializable data record, so Unity can store and show its public fields.
 */
using UnityEngine;

[System.Serializable]
public class PlayerProp {
	public string name;
	public int level;
	public int price;
	public int life;
	public float score;
	public bool locked;
}
