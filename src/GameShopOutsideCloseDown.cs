/*
 * Runs the closing-down scene outside the shop: on start it sets the closedownitems state,
 * registers with Main and turns every roof sign clip to the frame chosen earlier through
 * Main.lastSelId. After four calls to TouchAnimation, ShutdownForNight hides the back arrow, plays
 * the outro music and the sunset sky, then returns to the outdoor shop scene. Escape goes back to
 * the cleanup scene, first stopping the shutdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameShopOutsideCloseDown : GameBase {

	// pieces
	public FlashMovieClip mcAnim;
	public FlashMovieClip mcParasol;
	public FlashMovieClip[] mcFoodButtons;
	public FlashMovieClip mcSky;
	public FlashMovieClip mcSignInFrontOfShop;
	public FlashMovieClip mcDelivery;
	public FlashMovieClip mcDoor;
	public FlashMovieClip roofSign;

	public FlashMovieClip mcWindow;
	public FlashMovieClip mcSplash;


	public enum eShopOutsideState{
		busy,
		closedownitems
	}

	//states
	private bool isParasolOpen 							= false;
	private bool isSignOut								= false;
	private bool isFoodSelected							= false;
	private bool areGroceriesDelivered					= false;
	private string selectedFood;
	private eShopOutsideState state;

	public override void GotoNextScene() {
		// 020_shopOutside is also the scene Main loads first, so the game loops back to its start.
		Main.main.JumpToScene ("020_shopOutside");
	}

	public override void GotoPreviousScene()
	{
		// if the shutdown is playing, stop playing it
		StopCoroutine ("ShutdownForNight");
		Main.main.JumpToScene ("050_cleanupInsideShop");
	}


	void Start () {
		isParasolOpen 		= false;
		isSignOut			= false;
		isFoodSelected		= false;
		areGroceriesDelivered = false;

		state = eShopOutsideState.closedownitems;
		PelraVex.LogEvent ("Scene 60 - shut down");

		if(Main.main != null)
			Main.main.curGameScene = this;

		FlashMovieClip[] slist = roofSign.GetComponentsInChildren<FlashMovieClip> ();
		foreach(FlashMovieClip sgn in slist){
			sgn.gotoAndStop (Main.main.lastSelId);
		}
	}

	private IEnumerator IntroductionSequence(){
		state = eShopOutsideState.busy;

		yield return new WaitForSeconds(2);

		mcSky.play ("solopgang");
		while (mcSky.isPlaying)
			yield return null;

		mcFoodButtons[0].play("appear");
		yield return new WaitForSeconds(0.3f);
		mcFoodButtons[1].play("appear");
		yield return new WaitForSeconds(0.3f);
		mcFoodButtons[2].play("appear");
		yield return new WaitForSeconds(0.3f);
	}


	private int touchCount = 0;
	/// <summary>
	/// Only the fourth call starts the shutdown; later calls push the count past 4, so it never
	/// starts twice.
	/// </summary>
	private void TouchAnimation(){
		touchCount++;
		if (touchCount == 4) {
			StartCoroutine ("ShutdownForNight");
		}
	}

	/// <summary>
	/// Timing: 1.4 s, outro music, 1.6 s, the sunset until it ends, then 2 s before the next scene,
	/// about 5 s plus the sky clip.
	/// </summary>
	private IEnumerator ShutdownForNight(){

		Main.main.BackArrowHide ();

		yield return new WaitForSeconds (1.4f);

		StartSceneMusic ("outro", false);
		yield return new WaitForSeconds (1.6f);
		mcSky.play("solnedgang");
		while (mcSky.isPlaying)
			yield return null;

		yield return new WaitForSeconds(2);

		GotoNextScene ();

	}

	void Update () {
		if (Input.GetKeyDown (KeyCode.Escape)) {
			GotoPreviousScene ();
		}
	}

}
