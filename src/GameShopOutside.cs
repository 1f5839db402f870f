/*
 * Drives the outdoor shop scene as a tap-driven state machine: a splash screen, a sunrise intro,
 * choosing one of three food buttons, then tapping the parasol, the door and the delivery car in
 * turn before moving to the next scene. Update raycasts each new touch and dispatches on the
 * current eShopOutsideState, so a tap only counts for the object that state expects. Each step
 * runs as a coroutine that sets state to busy while it animates and then sets the next waiting
 * state, often starting an idle loop that repeats while that state holds. ResetScene returns every
 * piece to the splash, both at start and when going back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameShopOutside : GameBase {
	// pieces

	public string musicB;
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
	public FlashMovieClip TVButton;
	public FlashMovieClip TVButtonHolder;

	/// <summary>
	/// No case in Update handles busy, so taps are ignored while a sequence animates; night holds
	/// only until IntroductionSequence replaces it with busy in the same frame.
	/// </summary>
	public enum eShopOutsideState{
		busy,
		splash,
		night,
		sunrise,
		pressbtn,
		pressshopdoor,
		pressparasol,
		pressdeliverys
	}

	//states
	private bool isParasolOpen 							= false;
	private bool isSignOut								= false;
	private bool isFoodSelected							= false;
	private bool areGroceriesDelivered					= false;
	private string selectedFood;
	/// <summary>
	/// Begun once the food choice is made, reset when the door is tapped, and stopped when going
	/// back to the splash.
	/// </summary>
	public  Hint hintPF;

	private eShopOutsideState state;

	public override void GotoNextScene() {
		Main.main.BackArrowHide();
		Main.main.JumpToScene("030_placeGoodsInsideShop");
	}

	/// <summary>
	/// Nothing lies before the splash, so back is ignored there; isGoingPrev keeps a second back
	/// press from starting another return while ReturnToSplash runs.
	/// </summary>
	public override void GotoPreviousScene() {
		if(state == eShopOutsideState.splash)
			return;

		if (isGoingPrev == false) {
			hintPF.Stop ();
			// The step sequences of this run end here, so none goes on under the splash.
			StopAllCoroutines ();
			StartCoroutine ("ReturnToSplash");
		}
	}

	private bool isGoingPrev = false;
	/// <summary>
	/// The loader covers the scene and the 0.4 s wait lets it close, so the reset happens out of
	/// sight before the loader opens again.
	/// </summary>
	private IEnumerator ReturnToSplash(){
		StopSceneMusic ();
		isGoingPrev = true;

		Main.main.ShowLoader ();
		yield return new WaitForSeconds (0.4f);

		// reset all stuff
		ResetScene ();

		Main.main.HideLoader ();
		Main.main.BackArrowHide ();
		isGoingPrev = false;

	}

	void Start () {
		StartCoroutine (StartupSeq ());
	}

	/// <summary>
	/// Registers this scene in Main.curGameScene and subscribes to cross-promotion changes so the
	/// TV button can follow them.
	/// </summary>
	private IEnumerator StartupSeq(){
		ResetScene ();

		PelraVex.LogEvent ("Scene 20 - Outside shop");

		if(Main.main != null)
		Main.main.curGameScene = this;

        if (CrossPromotionController.Instance)
        {
            CrossPromotionController.Instance.OnCrossPromoActivated += HandleOnCrossPromoActivated;
        }
		yield return null;
	}

    /// <summary>
    /// The TV button leaves while cross-promotion is active and comes back only if the splash is
    /// still showing, so it stays away during play.
    /// </summary>
    private void HandleOnCrossPromoActivated(bool activated)
    {
		if(activated)
		{
			TVButtonHolder.play("exit");
		}
		else if(state == eShopOutsideState.splash)
		{
			TVButtonHolder.play("enter");
		}
	}

	/// <summary>
	/// With _showAnimBtn true the splash plays firstStart and then loops in; both calls in this
	/// class use the default, so it just loops in. Then every piece goes back to its first frame,
	/// the parasol becomes the only hinted object, and state returns to splash.
	/// </summary>
	private void ResetScene(bool _showAnimBtn = false){
		mcSplash.gameObject.SetActive (true);
		if (_showAnimBtn) {
			print ("...................ResetScene .. SHOW ANIM BTN .. adding loop to queue ");
			mcSplash.stop ();
			mcSplash.play ("firstStart");
			mcSplash.playQueued ("in", true);
		} else {
			print ("...................ResetScene.. ALL allready in. just play loop ");
			mcSplash.stop ();
			mcSplash.play ("in", true);
		}
		// clean state vars
		isParasolOpen		= false;
		isSignOut			= false;
		isFoodSelected		= false;
		areGroceriesDelivered = false;
		// close parasol
		mcParasol.gotoAndStop("lukket");
		// start at night
		mcSky.gotoAndStop ("nat");
		// close shop sign
		roofSign.gotoAndStop ("start");
		// close sign out the front of shop sign
		mcSignInFrontOfShop.gotoAndStop ("lukket");
		// the green car is not there
		mcDelivery.gotoAndStop ("notthere");
		mcSignInFrontOfShop.gotoAndStop ("closed");
		// the hint starts at the parasol again
		mcParasol.GetComponent<Hintable>().IsActive = true;
		mcDoor.GetComponent<Hintable>().IsActive = false;
		mcDelivery.GetComponent<Hintable>().IsActive = false;

		// reset state
		state = eShopOutsideState.splash;

		// gotoAndStop(0) puts each food button back on its first frame, ready for its appear clip
		// in the intro.
		mcFoodButtons [0].gotoAndStop (0);
		mcFoodButtons [1].gotoAndStop (0);
		mcFoodButtons [2].gotoAndStop (0);


		// WaitForTVShow holds the TV button until Main is back in splash: on first load Main
		// switches to doingstuff during its fade-in and to splash about 1.7 s later, while on
		// later resets Main is already in splash and the button enters at once.
		StartCoroutine (WaitForTVShow ());
        if (CrossPromotionController.Instance)
        {
            CrossPromotionController.Instance.Show();
        }
		Main.main.BackArrowHide ();
	}

	private IEnumerator WaitForTVShow(){
		while (Main.main.state != Main.eFenlatiaGameState.splash)
			yield return null;
		TVButtonHolder.play("enter");
	}

	/// <summary>
	/// Waits for the fadeout clip to end before the intro starts, then removes cross-promotion and
	/// the TV button for play.
	/// </summary>
	private IEnumerator StartGame(){
		print ("...................StartGame()");
		mcSplash.stop ();
		mcSplash.play ("fadeout");
		while (mcSplash.isPlaying)
			yield return null;

		print ("...................start IntroductionSequence...");

		state = eShopOutsideState.night;
		StartCoroutine("IntroductionSequence");
        if (CrossPromotionController.Instance)
        {
            CrossPromotionController.Instance.Hide();
        }
		TVButtonHolder.play("exit");
	}

	/// <summary>
	/// Timing: 2 s wait, the sunrise sky until it ends, then the three buttons appear 0.3 s apart;
	/// taps on them count only from pressbtn, about 0.9 s after the first began appearing.
	/// </summary>
	private IEnumerator IntroductionSequence(){

		// music plays once; musicB takes over, looping, 2 s after the buttons are tappable.
		StartSceneMusic(music, false);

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

		state = eShopOutsideState.pressbtn;

		Main.main.BackArrowShow ();

		yield return new WaitForSeconds(2);

		StartSceneMusic(musicB, true);

	}

	/// <summary>
	/// Plays the chosen button's click and fades the other two 0.2 s apart. The chosen index goes
	/// to Main.lastSelId, which picks the roof sign frame here and in the close-down scene; tapping
	/// mcFoodButtons[2], for example, gives selid 2, so every sign clip stops on frame 2.
	/// </summary>
	private IEnumerator PressCakeIceBurgerButtonSequence(FlashMovieClip selectedBtn){
		state = eShopOutsideState.busy;

		selectedBtn.play("click");
		yield return new WaitForSeconds(0.3f);
		int selid = -1;
		int idx = 0;
		foreach (FlashMovieClip fmc in mcFoodButtons) {
			if( fmc != selectedBtn ){
				fmc.play ("fadeout");
				yield return new WaitForSeconds(0.2f);
			}else{
				selid = idx;
				Main.main.lastSelId = selid;
			}
			idx++;
		}
		yield return new WaitForSeconds(0.2f);
		selectedBtn.play ("disappear");
		yield return new WaitForSeconds(0.7f);

		// GetComponentsInChildren also returns roofSign itself, so it too stops on selid before
		// playing start.
		FlashMovieClip[] slist = roofSign.GetComponentsInChildren<FlashMovieClip> ();
		foreach(FlashMovieClip sgn in slist){
			sgn.gotoAndStop (selid);
		}

		roofSign.play ("start");


		state = eShopOutsideState.pressparasol;
		StartCoroutine ("PressParasolIdleSequence");
		hintPF.Begin ();
	}

	/// <summary>
	/// Replays the closed parasol clip every 2 s as a prompt; once the parasol tap moves state on,
	/// the loop ends after its current clip and wait.
	/// </summary>
	private IEnumerator PressParasolIdleSequence(){
		while (state == eShopOutsideState.pressparasol) {
			mcParasol.play ("lukket");
			while (mcParasol.isPlaying)
				yield return null;

			yield return new WaitForSeconds(2);
		}
	}

	/// <summary>
	/// Door, car, front sign and car clips play one after another, each waiting for the previous to
	/// end, before the delivery tap is accepted.
	/// </summary>
	private IEnumerator OpenDoorAndShopSequence(){
		state = eShopOutsideState.busy;

		mcDoor.play("open");
		while(mcDoor.isPlaying)
			yield return null;

		mcDelivery.play("carappar");
		while(mcDelivery.isPlaying)
			yield return null;

		mcSignInFrontOfShop.play("open");
		while(mcSignInFrontOfShop.isPlaying)
			yield return null;

		mcDelivery.play("carappear");
		while(mcDelivery.isPlaying)
			yield return null;

		state = eShopOutsideState.pressdeliverys;
		StartCoroutine ("PressDeliveryIdleSequence");

	}

	/// <summary>
	/// Same prompt loop as the parasol, ending once the door tap's sequence sets busy.
	/// </summary>
	private IEnumerator PressDoorIdleSequence(){
		while (state == eShopOutsideState.pressshopdoor) {
			mcDoor.play ("closed");
			while (mcDoor.isPlaying)
				yield return null;

			yield return new WaitForSeconds(2);
		}
	}

	/// <summary>
	/// The back arrow goes away while the car drives into the shop; the next scene loads when that
	/// clip ends.
	/// </summary>
	private IEnumerator BringInDeliveriesSequence(){
		state = eShopOutsideState.busy;

		Main.main.BackArrowHide ();
		mcDelivery.play("intoshop");
		while(mcDelivery.isPlaying)
			yield return null;

		GotoNextScene ();
	}

	/// <summary>
	/// Prompt loop for the car, ending when BringInDeliveriesSequence sets busy.
	/// </summary>
	private IEnumerator PressDeliveryIdleSequence(){
		while (state == eShopOutsideState.pressdeliverys) {
			mcDelivery.play ("idle");
			while (mcDelivery.isPlaying)
				yield return null;

			yield return new WaitForSeconds(2);
		}
	}

	/// <summary>
	/// Plays touch, then release while the holder exits, and jumps to the cinema once release ends.
	/// </summary>
	private IEnumerator GotoCinema(){
		TVButton.play ("touch");
		while (TVButton.isPlaying)
			yield return null;
		TVButton.play ("release");
		TVButtonHolder.play ("exit");
		while (TVButton.isPlaying)
			yield return null;

		Main.main.JumpToScene ("CinemaScene");
        if (CrossPromotionController.Instance)
        {
            CrossPromotionController.Instance.Hide();
        }
		Main.main.BackArrowShow ();
	}

	void Update () {
		// Every input point pressed this frame is checked, but while cross-promotion is active the
		// whole method returns, so no tap reaches the scene. RaycastAll can return several hits,
		// each dispatched on state in turn, so a state change made by one hit already applies to
		// the next.
		for (int i = 0, imax = Utils.GetNumInputPoints(); i < imax; i++)
		{
			if (Utils.GetInputPointDown(i))
			{
				Vector2 point = Utils.GetInputPoint(i);
				Ray aimray = Camera.mainCamera.ScreenPointToRay(point);

				if (CrossPromotionController.Instance && CrossPromotionController.Instance.IsActive)
				{
					return;
				}

				// check if we hit anything
				RaycastHit[] hits = Physics.RaycastAll(aimray);
				foreach(RaycastHit hit in hits){

					print ("HIT PRESS: " + hit.collider.name );

					switch(state)
					{

					case eShopOutsideState.splash:
						if(hit.collider.gameObject.name ==  "mc_btnStartAnim"){
							if(Main.main.state == Main.eFenlatiaGameState.splash){
								// A tap while the splash fades out starts it again, not a second time.
								StopCoroutine("StartGame");
								StartCoroutine("StartGame");
							}
						}
						else if(hit.collider.gameObject == TVButton.gameObject){
							// Restarting GotoCinema means repeated TV taps restart its touch
							// animation rather than run two jumps side by side.
							StopCoroutine ("GotoCinema");
							StartCoroutine ("GotoCinema");
						}
						break;

					// Subset numbers don't follow button order: button 1 sets subset 2 and button
					// 2 sets subset 1. The sequence sets busy before its first yield, so further
					// taps in this frame are ignored.
					case eShopOutsideState.pressbtn:
						if(hit.collider.gameObject == mcFoodButtons[0].gameObject){
							FoodConfigurator.SetFoodSubset (0);
							StartCoroutine(PressCakeIceBurgerButtonSequence(mcFoodButtons[0]));
						}else if(hit.collider.gameObject == mcFoodButtons[1].gameObject){
							FoodConfigurator.SetFoodSubset (2);
							StartCoroutine(PressCakeIceBurgerButtonSequence(mcFoodButtons[1]));
						}else if(hit.collider.gameObject == mcFoodButtons[2].gameObject){
							FoodConfigurator.SetFoodSubset (1);
							StartCoroutine(PressCakeIceBurgerButtonSequence(mcFoodButtons[2]));
						}
						break;

					case eShopOutsideState.pressparasol:
						
						// Changing state first ends PressParasolIdleSequence's loop, and the hint
						// moves from the parasol to the door.
						if(hit.collider.gameObject == mcParasol.gameObject){
							state = eShopOutsideState.pressshopdoor;
							mcParasol.play("open");	
							StartCoroutine("PressDoorIdleSequence");
							mcParasol.GetComponent<Hintable>().IsActive=false;
							mcDoor.GetComponent<Hintable>().IsActive=true;
						}
						break;
					case eShopOutsideState.pressshopdoor:
						// OpenDoorAndShopSequence sets busy at once, which ends the door prompt
						// loop.
						if(hit.collider.gameObject == mcDoor.gameObject){
							StartCoroutine("OpenDoorAndShopSequence");
							mcDoor.GetComponent<Hintable>().IsActive=false;
							mcDelivery.GetComponent<Hintable>().IsActive=true;
							hintPF.Reset ();
						}
						break;
					case eShopOutsideState.pressdeliverys:
						if(hit.collider.gameObject == mcDelivery.gameObject){
							StartCoroutine("BringInDeliveriesSequence");
						}

						break;
					}
				}
			}
		}
	}



}
