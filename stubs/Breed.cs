// Stand-in for the Breed pooling helper: pools of inactive copies of a prefab.
using System.Collections.Generic;
using UnityEngine;

public class Breed {
	static Breed instance;

	public static Breed Instance () {
		if (instance == null) instance = new Breed();
		return instance;
	}

	public BreedPool Create (string name, GameObject prefab) {
		return new BreedPool(prefab);
	}
}

public class BreedPool {
	GameObject prefab;
	List<GameObject> copies = new List<GameObject>();

	public BreedPool (GameObject prefab) {
		this.prefab = prefab;
	}

	GameObject NewCopy () {
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.SetActiveRecursively(false);
		copies.Add(go);
		return go;
	}

	public void Preload (int n) {
		for (int i = 0; i < n; i++) NewCopy();
	}

	public GameObject Spawn (Vector3 pos, Quaternion rot) {
		GameObject go = copies.Find(c => !c.active) ?? NewCopy();
		go.transform.position = pos;
		go.transform.rotation = rot;
		go.SetActiveRecursively(true);
		return go;
	}

	public void Unspawn (GameObject go) {
		go.SetActiveRecursively(false);
	}
}
