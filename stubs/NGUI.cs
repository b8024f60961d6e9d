// Stand-in for the NGUI widget library: the widgets keep what is set and draw nothing; tweens
// only remember their direction, and the grid and spring panel move their children or panel.
using UnityEngine;

public class UILabel : MonoBehaviour {
	public string text = "";
	public Color color = Color.white;
}

public class UISlider : MonoBehaviour {
	public float sliderValue;
}

public class UITexture : MonoBehaviour {
	public Texture mainTexture;
}

public class UIScrollBar : MonoBehaviour {
	public float scrollValue;
}

public class UICheckbox : MonoBehaviour {
	public Transform radioButtonRoot;
	public bool startsChecked;
	bool state;

	// A change sends "OnActivate" with the new state to its own object; checking one in a radio
	// group first unchecks the checked ones under the root.
	public bool isChecked {
		get { return state; }
		set {
			if (value == state) return;
			if (value && radioButtonRoot) Uncheck(radioButtonRoot);
			state = value;
			gameObject.SendMessage("OnActivate", value, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Uncheck (Transform t) {
		foreach (UICheckbox cb in t.GetComponents<UICheckbox>())
			if (cb != this) cb.isChecked = false;
		foreach (Transform child in t) Uncheck(child);
	}

	void Start () {
		if (startsChecked) isChecked = true;
	}
}

public class UITweener : MonoBehaviour {
	public bool playedForward;

	public void Play (bool forward) {
		playedForward = forward;
		enabled = true;
	}

	// Tweens finish at once here: there is nothing to rewind.
	public void Reset () {
	}
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;
}

public class TweenScale : UITweener {
}

public class TweenPosition : UITweener {
	public static TweenPosition Begin (GameObject go, float duration, Vector3 pos) {
		TweenPosition tween = go.GetComponent<TweenPosition>();
		if (tween == null) tween = go.AddComponent<TweenPosition>();
		go.transform.localPosition = pos;
		tween.Play(true);
		return tween;
	}
}

public class UIButtonTween : MonoBehaviour {
	public void Play (bool forward) {
		foreach (UITweener tween in GetComponents<UITweener>()) tween.Play(forward);
	}
}

public class UIGrid : MonoBehaviour {
	public bool repositionNow;
	public float cellHeight = 200f;

	// Lays the active children out in one column, one cell apart.
	void Update () {
		if (!repositionNow) return;
		repositionNow = false;
		int i = 0;
		foreach (Transform child in transform)
			if (child.gameObject.active) child.localPosition = new Vector3(0, 0f - cellHeight * i++, 0);
	}
}

public class SpringPanel : MonoBehaviour {
	public Vector3 target;

	// Closes a quarter of the distance each frame, snaps within one unit, then turns itself off.
	void Update () {
		Vector3 d = target - transform.localPosition;
		if (d.x * d.x + d.y * d.y + d.z * d.z < 1f) {
			transform.localPosition = target;
			enabled = false;
		}
		else {
			transform.localPosition += d * 0.25f;
		}
	}
}
