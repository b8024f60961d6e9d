// Stand-in for the in-app gem store: in-app billing is not rebuilt, so nothing is ever bought.
using UnityEngine;

public class BuyGems : MonoBehaviour {
}
