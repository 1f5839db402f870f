using UnityEngine;

/// <summary>
/// The arrow in the top-left corner: a tap on it sends the current scene back.
/// </summary>
public class BackArrow : MonoBehaviour {

	public void SetVisible(bool visible){
		gameObject.SetActive(visible);
	}

	void OnMouseDown(){
		Main.main.curGameScene.GotoPreviousScene();
	}
}
