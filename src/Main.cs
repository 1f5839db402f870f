/*
 * Holds game-wide state that outlives scene loads: a static instance set in Awake, the loader and
 * fade overlays, the music source and the back arrow. Update loads the first scene once, from
 * init, and FadeInStartSequence later marks the splash as ready, which scenes wait on. JumpToScene
 * closes the loader, loads the scene asynchronously and reopens the loader when loading ends.
 * lastSelId and curGameScene carry values between scenes.
 */
using UnityEngine;
using System.Collections;

public class Main : MonoBehaviour {

	public static Main main;
	/// <summary>
	/// When set, the named scene loads instead of 020_shopOutside and the black fade layer jumps to
	/// its last frame.
	/// </summary>
	public static bool isLoadedFromScene 		= false;
	public static string isLoadedFromSceneName 	= string.Empty;
	public Object[] scenes;


	[SerializeField]
	private FlashMovieClip loader;
	[SerializeField]
	private FlashMovieClip blackFadeLayer;
	[SerializeField]
	private FlashMovieClip greenFadeLayer;
	[SerializeField]
	private FlashMovieClip icons;
	[SerializeField]
	private BackArrow backarrow;




	public enum eFenlatiaGameState{
		init,
		splash,
		doingstuff
	}
	/// <summary>
	/// Goes init, then splash and in the same frame doingstuff as the fade starts, then splash
	/// again after one frame plus 0.3 + 1.0 + 0.4 s, which GameShopOutside waits for.
	/// </summary>
	public eFenlatiaGameState state = eFenlatiaGameState.init;


	void Awake(){
		main = this;
		Debug.Log ("The MAIN!");
	}
	
	// Use this for initialization
	void Start () {
		// Keeps this object across scene loads so Main.main stays valid in every scene.
		DontDestroyOnLoad (this);
	}
	
	public Camera mycam;

	public GameBase curGameScene;
	public int lastSelId;

	// Update is called once per frame
	void Update () {

		switch(state){
		case eFenlatiaGameState.init:
			// LOAD MAIN SCENE
			string scen = "020_shopOutside";
			// Leaving init here makes the first-scene load run only once.
			state = eFenlatiaGameState.splash;
			if (isLoadedFromScene) {
				Debug.Log ("Main go to the scene: " + isLoadedFromSceneName );
				blackFadeLayer.gotoAndStop (blackFadeLayer.numFrames);
				scen = isLoadedFromSceneName;
			}
			Application.LoadLevelAsync (scen);
			StartCoroutine ("FadeInStartSequence");

			PelraVex.StartSession ("YOUR_ANALYTICS_APP_KEY");

			break;
		case eFenlatiaGameState.splash:
		break;
		}


	}

	private IEnumerator FadeInStartSequence(){
		state = eFenlatiaGameState.doingstuff;
		yield return null;

		yield return new WaitForSeconds (0.3f);
		greenFadeLayer.play("fadein");
		icons.play ("fadein");

		greenFadeLayer.play ("in");
		yield return new WaitForSeconds (1.0f);
		blackFadeLayer.play ();
		greenFadeLayer.play("out");
		icons.play ("fadeout");

		yield return new WaitForSeconds (0.4f);
		state = eFenlatiaGameState.splash;
	}

	/// <summary>
	/// Returns without loading when UpdateSleepStatus reports true.
	/// </summary>
	public void JumpToScene(string scenename){
        if (CrossPromotionController.Instance != null)
        {
            if (CrossPromotionController.Instance.UpdateSleepStatus())
            {
                return;
            }
        }
		StartCoroutine (SceneShift (scenename));
	}

	private IEnumerator SceneShift(string scenename){
		loader.play ("close");
		while(loader.isPlaying)
			yield return null;

		Application.LoadLevelAsync (scenename);
		// The loader opens again only after the async load ends, so the new scene shows once
		// loaded.
		while(Application.isLoadingLevel)
			yield return null;
		loader.play ("open");
	}

	public void ShowLoader(){
		loader.play ("close");
	}
	
	public void HideLoader(){
		loader.play ("open");
	}

	AudioSource musicSovs;
    
	public void StopMusic(){
        if (musicSovs != null)
        {
            musicSovs.Stop ();
        }
	}

	/// <summary>
	/// The music object is created once and kept across scenes; each call loads the clip by name
	/// from Resources and restarts playback.
	/// </summary>
	public void PlayMusic(string name, bool loop = true){
		if (musicSovs == null) {
			GameObject music = new GameObject ("MusicSauce");
			music.AddComponent<AudioSource> ();
			musicSovs = music.GetComponent<AudioSource> ();
			DontDestroyOnLoad (music);
		}
		musicSovs.clip = (AudioClip)Resources.Load (name);
		musicSovs.loop = loop;
		musicSovs.Play ();
	}

	/// <summary>
	/// Moves the arrow to the camera's top-left corner, keeping its own z: an orthographic camera
	/// at (0,0) with size 5 and aspect 1.5 puts it at (-7.5, 5).
	/// </summary>
	public void BackArrowShow(){
		backarrow.SetVisible (true);

		Vector3 pos = mycam.transform.position;
		pos.z = backarrow.transform.position.z;
		pos.y += mycam.orthographicSize;
		pos.x -= mycam.orthographicSize * mycam.aspect;
		backarrow.transform.position = pos;

	}
	
	public void BackArrowHide(){
		backarrow.SetVisible (false);
	}







}
