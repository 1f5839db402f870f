using UnityEngine;

/// <summary>
/// Base of the game scenes: the back arrow sends the current scene back, and each scene plays its
/// music through Main.
/// </summary>
public abstract class GameBase : MonoBehaviour {

	public string music;

	protected void Awake(){
	}

	public abstract void GotoNextScene();

	public abstract void GotoPreviousScene();

	public void StartSceneMusic(string name = null, bool loop = true){
		Main.main.PlayMusic(name ?? music, loop);
	}

	public void StopSceneMusic(){
		Main.main.StopMusic();
	}
}
