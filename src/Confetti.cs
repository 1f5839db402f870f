using UnityEngine;

/// <summary>
/// The confetti burst over a finished order: Reset plays its clip again from the start.
/// </summary>
public class Confetti : MonoBehaviour {

	public void Reset(){
		GetComponent<FlashMovieClip>().play(0);
	}
}
