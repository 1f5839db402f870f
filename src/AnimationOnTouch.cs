using UnityEngine;

/// <summary>
/// A tap on the object plays its clip, marks it touched and tells the current scene.
/// </summary>
public class AnimationOnTouch : MonoBehaviour {

	public bool touched;

	void OnMouseDown(){
		GetComponent<FlashMovieClip>().play();
		touched = true;
		Main.main.curGameScene.SendMessage("TouchAnimation", SendMessageOptions.DontRequireReceiver);
	}
}
