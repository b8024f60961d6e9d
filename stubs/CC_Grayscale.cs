// Stand-in for the CC_Grayscale image effect: nothing is drawn, only its enabled flag is kept.
using UnityEngine;

public class CC_Grayscale : MonoBehaviour {
}
