using UnityEngine;

/// <summary>
/// Turns touches into string presses: string 0's enemies come from the right, so the right half
/// of the screen is string 0 and the left half string 1. Taps count only while the song plays.
/// </summary>
public class TouchControl : MonoBehaviour {
	
	private MusicGameplay gameplay;
	private SongPlayer player;
	
	private void Start() {
		gameplay = GetComponent<MusicGameplay>();
		player = GetComponent<SongPlayer>();
	}
	
	private void Update() {
		if (!player.IsPlaying()) {
			return;
		}
		bool right = WasButtonJustPressed(0);
		bool left = WasButtonJustPressed(1);
		if (right && left) {
			gameplay.WillPlayAnimation(2);
		}
		else if (right || left) {
			gameplay.WillPlayAnimation(1);
		}
	}
	
	public bool WasButtonJustPressed(int stringIndex) {
		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Began && (touch.position.x >= Screen.width / 2f) == (stringIndex == 0)) {
				return true;
			}
		}
		return false;
	}
}
