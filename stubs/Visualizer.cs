// Stand-in for the music visualizer plug-in: its music-reactive effects draw nothing here.
using UnityEngine;

public class VisManager : MonoBehaviour {
	public AudioSource audioSource;
}

public class VisBaseTrigger : MonoBehaviour {
}

public class VisMessageTrigger : VisBaseTrigger {
}
