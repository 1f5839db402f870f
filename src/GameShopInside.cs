/*
 * Runs a shop-counter minigame as a per-frame state machine in Update. It picks three distinct
 * characters, loads their scenes additively, waits until every window has been touched, then
 * serves the customers at the head of activeCharacters one by one. For each order it shows a
 * random food in a speech bubble and lets the player pick one menu piece per layer, flying each
 * piece onto a stack whose top "mc_stackplace" child becomes the next build point. The coroutines
 * FoodFlyToAssembly and FinishOrder handle the timed parts and hand control back by setting state.
 * buildList, foodBuildStep, buildParent and buildLocation are shared with popLastAssembledItem,
 * and the scene moves on once no customers remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameShopInside : GameBase
{

	private enum eGameState
	{
		init,
		initCharacters,
		initCharacters2,
		openWindows,
		charactersApproaching,
		presentOrder,
		prepareRound,
		selectMenuFoodPiece,
		foodFlyaraound,
		orderFinished
	}

	public string[] availableCharacters;
	public FlashMovieClip insideShop;
	public List<BuyingCharacter> activeCharacters;
	/// <summary>
	/// Drives Update; the coroutines move it on from foodFlyaraound and orderFinished, which do
	/// nothing themselves.
	/// </summary>
	private eGameState state = eGameState.init;

	// windows MC and linking it to the relaxed animation...
	public AnimationOnTouch[] windows;
	public FlashMovieClip speechBubble;
	public MenuBar menu;
	public FoodConfigurator speechBubbleFood;

	public FlashMovieClip grabArm;
	public Transform grabPoint;
	List<FlashMovieClip> shadowBank = new List<FlashMovieClip>();
	public FlashMovieClip productDoneHilite;

	public Transform buildRoot;
	private Transform buildParent;
	private Vector3 buildLocation;
	/// <summary>
	/// Seconds the order bubble must stay up before building starts; set to 2 when a customer is
	/// ready to order.
	/// </summary>
	private float timeCountDown;

	/// <summary>
	/// Number of layers on the current stack: FoodFlyToAssembly adds one per landed piece,
	/// popLastAssembledItem takes one away, and prepareRound compares it with
	/// speechBubbleFood.layerCount.
	/// </summary>
	private int foodBuildStep;
	private int curCharacterId;

	public FlashMovieClip shadowSource;
	public FlashMovieClip rearestMC;

	public FlashMovieClip fingerHelp;
	private int fingerHelpId = 0;
	public Confetti confettiChild;

	public AudioSource sndCheer;
	public AudioSource sndApplause;
	public AudioSource sndFanfare;

	private bool panToFridgeStarted = false;
	public FlashMovieClip fridgeDoorAnim;

	/// <summary>
	/// Reset at the start of every order; while true, prepareRound ends the order even if fewer
	/// layers than layerCount were placed.
	/// </summary>
	public bool lastPlacedIsDeadendPiece = false;

	/// <summary>
	/// Gates popLastAssembledItem: false while a piece is flying or an order is finishing, true
	/// once a piece has landed.
	/// </summary>
	[HideInInspector]
	public bool mayUndo = false;

	private int loadCount;
	private int findCount;
	/// <summary>
	/// The three chosen names, used both as scene names to load and inside the GameObject name
	/// FindCharacter searches for.
	/// </summary>
	private List<string> charlist = new List<string>();
	/// <summary>
	/// Pieces of the current stack from the bottom up; index 0 is the base that FinishOrder
	/// presents and hands over.
	/// </summary>
	public List<FlashMovieClip> buildList = new List<FlashMovieClip>();

	void Start()
	{
		// The menu bar stays inactive until the first order is shown.
		menu.active = false;
		CapeAnalytics.LogEvent("Scene 40 - make food");
		menu.setGameShopRef(this);
	}

	void Awake()
	{
		base.Awake();
		if (Main.main != null)
		{
			Main.main.curGameScene = this;
		}
	}

	public override void GotoNextScene()
	{
		Main.main.JumpToScene("050_cleanupInsideShop");
	}

	public override void GotoPreviousScene()
	{
		Main.main.JumpToScene("030_placeGoodsInsideShop");
	}

	void Update()
	{
		switch (state)
		{
		case eGameState.init:
	
			state = eGameState.initCharacters;


			speechBubble.gotoAndStop("off");

			speechBubbleFood.gameObject.SetActive(false);

			Camera.mainCamera.GetComponent<CameraAngles>().GoToPosition(0, 4f);
			buildLocation = buildRoot.transform.position;
			buildParent = buildRoot;
			buildLocation = buildParent.position;

			productDoneHilite.gameObject.SetActive(false);

			// The base shadow stays hidden until the first piece of a stack lands.
			shadowSource.alpha = 0;

			break;



		case eGameState.initCharacters:

			// load 3 characters additively
			while (charlist.Count < 3)
			{
				// Draws until three different names are collected, so availableCharacters needs at
				// least three distinct entries or this loop does not end.
				string temp = availableCharacters[UnityEngine.Random.Range(0, availableCharacters.Length)];
				if (charlist.IndexOf(temp) < 0)
					charlist.Add(temp);
			}

			// The loaded objects are looked up in the next state, on a later frame, instead of
			// right after these calls.
			Application.LoadLevelAdditive(charlist[0]);
			Application.LoadLevelAdditive(charlist[1]);
			Application.LoadLevelAdditive(charlist[2]);

			state = eGameState.initCharacters2;
			break;

		case eGameState.initCharacters2:

			// put them in the list!
			activeCharacters = new List<BuyingCharacter>();

			activeCharacters.Add(FindCharacter(charlist[0]));
			activeCharacters.Add(FindCharacter(charlist[1]));
			activeCharacters.Add(FindCharacter(charlist[2]));

			// Gives each customer its own z (50, 60 and 70) and shifts it 180 along x from where
			// it was loaded.
			float f = 50f;
			foreach (BuyingCharacter c in activeCharacters)
			{
				FlashMovieClip clip = c.GetComponent<FlashMovieClip>();
				clip.gotoAndStop(0);
				Vector3 offscreen = clip.mother.transform.position;
				offscreen.z = f;
				f += 10;
				offscreen.x += 180;
				clip.mother.transform.position = offscreen;
			}


			state = eGameState.openWindows;
			break;




		case eGameState.openWindows:
			// Runs every frame while waiting for the windows.
			if (Main.main != null)
				Main.main.BackArrowShow();

			// check if all windows have been touched
			bool allWindowsTouched = true;

			foreach (AnimationOnTouch t in windows)
			{
				if (!t.touched)
				{
					allWindowsTouched = false;
					break;
				}
			}
			

			if (allWindowsTouched)
			{
				state = eGameState.charactersApproaching;
				StartSceneMusic();
			}

			break;



		case eGameState.charactersApproaching:
			// check if a new character may approach the shop inside
			int nicestPosition = 4;

			foreach (BuyingCharacter c in activeCharacters)
			{
				if (c.destinationPosition == 0)
					continue;
				if (c.destinationPosition < nicestPosition)
					nicestPosition = c.destinationPosition;
			}

			// The first idle or walking customer in list order ends the pass. A ready one does not,
			// so while it orders the next idle one walks up to the slot behind it.
			foreach (BuyingCharacter c in activeCharacters)
			{
				if (c.state == BuyingCharacter.eCharacterState.semi || (c.state == BuyingCharacter.eCharacterState.idle))
				{
					// may start to walk from the door to the counter
					c.WalkToPosition((nicestPosition == 0 ? 3 : nicestPosition - 1));
					break;
				}
				if (c.state == BuyingCharacter.eCharacterState.approaching)
				{
					break;
				}
				if (c.state == BuyingCharacter.eCharacterState.readyToOrder)
				{
					// start the pan-to-fridge actions...
					panToFridgeStarted = false;

					// show dialog balloon over the customer
					state = eGameState.presentOrder;
					speechBubbleFood.GenerateRandomFood();
					speechBubble.play("start");
					speechBubbleFood.gameObject.SetActive(true);
					// The food grows from 0.05 back to its own scale over 0.4 seconds after a
					// 0.3-second delay.
					Vector3 keepThatScale = speechBubbleFood.transform.localScale;
					speechBubbleFood.transform.localScale = new Vector3(.05f, .05f, .05f);
					iTween.ScaleTo(speechBubbleFood.gameObject, iTween.Hash("scale", keepThatScale, "time", .4f, "delay", .3f));
					menu.active = true;
					timeCountDown = 2f;
				}

			}
			break;



		case eGameState.presentOrder:
			lastPlacedIsDeadendPiece = false;
			timeCountDown -= Time.deltaTime;
			// The flag makes the camera pan, fridge coroutine and attention call run once per
			// order, although this state runs every frame.
			if (!panToFridgeStarted)
			{
				panToFridgeStarted = true;
				print("start pan to new position");
				Camera.mainCamera.GetComponent<CameraAngles>().GoToPosition(2, 2f);
				StartCoroutine("panToFridge");
				activeCharacters[0].AttentionSide(1);
			}
			// Building starts only when the bubble animation has stopped and the two-second
			// countdown has run out.
			if (speechBubble.isPlaying)
				break;

			if (timeCountDown > 0)
				break;
			else
			{


				foodBuildStep = 0;
				state = eGameState.prepareRound;

				// starting point to build the burger
				buildParent = buildRoot;
				buildLocation = buildParent.position;
			}
			break;

		case eGameState.prepareRound:

			// An order ends when the stack has as many layers as the ordered food or a dead-end
			// piece was placed.
			if ((foodBuildStep >= speechBubbleFood.layerCount) || lastPlacedIsDeadendPiece)
			{


				state = eGameState.orderFinished;

				// set them all inactive...
				menu.SetSubsetActive(foodBuildStep, 0, speechBubbleFood);

				activeCharacters[0].AttentionSide(0);

				// receive some applause and float over the customer
				StartCoroutine("FinishOrder");
			}
			else
			{
				// setup the menu bar below according to foodBuildStep
				print(" set active subset..   FoodConfigurator.allPieces.Length: " + FoodConfigurator.allPieces.Length);
				// Offers the menu pieces that fit layer foodBuildStep of the ordered food.
				menu.SetSubsetActive(foodBuildStep, FoodConfigurator.allPieces.Length, speechBubbleFood);
				menu.curchar = activeCharacters[0];
				menu.mayClick = true;
				state = eGameState.selectMenuFoodPiece;
			}
			break;


		case eGameState.selectMenuFoodPiece:
			// Polled each frame; mayClick is cleared at once so no second piece is picked while
			// one is flying.
			FlashMovieClip q = menu.HasSelectedItem();
			if (q != null)
			{
				print(" lastPlacedIsDeadendPiece : " + lastPlacedIsDeadendPiece);
				menu.mayClick = false;


				// which moveclip was selected?
				StartCoroutine("FoodFlyToAssembly");
				state = eGameState.foodFlyaraound;

			}
			break;



		case eGameState.foodFlyaraound:
			break;
		case eGameState.orderFinished:
			break;

		}
	}


	/// <summary>
	/// Linear scan of the current stack by reference.
	/// </summary>
	public bool isAnAssembledItem(FlashMovieClip fmc)
	{
		foreach (FlashMovieClip f in buildList)
		{
			if (f == fmc)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Undo of the top piece: it flies 1000 units up and out of view, foodBuildStep drops by one,
	/// and prepareRound sets up the menu for that layer again. The build point moves to the new
	/// top's mc_stackplace, or back to buildRoot with the shadow hidden when the stack is empty.
	/// </summary>
	public void popLastAssembledItem()
	{
		print("POP!");
		if (!mayUndo)
			return;

		FlashMovieClip top = buildList[buildList.Count - 1];
		buildList.RemoveAt(buildList.Count - 1);

		// move it up and out of scene...
		Vector3 topmost = top.transform.position + new Vector3(0, 1000, 0);
		iTween.MoveTo(top.gameObject, iTween.Hash("position", topmost, "time", .6f));

		foodBuildStep--;
		state = eGameState.prepareRound;
		if (buildList.Count > 0)
		{

			FlashMovieClip fmc = buildList[buildList.Count - 1];
			buildParent = fmc.transform.FindChild("mc_stackplace");
			buildLocation = buildParent.position;

		}
		else
		{
			// reset the building locations
			buildParent = buildRoot;
			buildLocation = buildParent.position;


			shadowSource.alpha = 0f;
		}


	}

	BuyingCharacter FindCharacter(string basename)
	{
		print("FindCharacter Character " + basename);
		// If no object has this name, characterRoot is null and the next line throws.
		GameObject characterRoot = GameObject.Find("FlashAnimation_040_Counter_" + basename + "_animation");
		print("Attempt at finding it: " + "FlashAnimation_040_Counter_" + basename + "_animation" + "   " + characterRoot);
		BuyingCharacter bc = characterRoot.GetComponentInChildren<BuyingCharacter>();
		print("bc found and return: " + bc);
		return bc;
	}


	/// <summary>
	/// Opens the fridge door 2.45 seconds after an order's camera pan starts.
	/// </summary>
	IEnumerator panToFridge()
	{

		yield return new WaitForSeconds(2.45f);
		fridgeDoorAnim.play("open");

	}


	/// <summary>
	/// Ends an order by closing the bubble and fridge, presenting the finished stack under
	/// productDoneHilite with fanfare and optional confetti, and handing it to the customer, who
	/// walks out carrying it. It then destroys the pieces and either calls up the next customer or
	/// leaves the scene.
	/// </summary>
	IEnumerator FinishOrder()
	{



		float orgScl = 0.6f;
		float bigScl = 0.71f;

		mayUndo = false;

		menu.curchar = null;

		speechBubble.play("stop");
		speechBubbleFood.gameObject.SetActive(false);


		activeCharacters[0].state = BuyingCharacter.eCharacterState.finished;
		fridgeDoorAnim.play("close");




		yield return new WaitForSeconds(1.3f);
		float lowY = buildList[0].transform.position.y;
		float topY = buildList[buildList.Count - 1].transform.position.y;
		float height = Mathf.Abs(topY - lowY);
		float ySize = buildList[buildList.Count - 1].getBounds().size.y;
		// Stack height is the distance between the base and top piece plus the top piece's bounds
		// height at scale 0.6.
		height += ySize * orgScl * .99f;
		print(" heigth: " + height);


		float basePos = 150;
		float yOffset = 0;
		float scaleMultiplier = 1f;

		// Tall stacks are lowered and shrunk: a height of 210 gives yOffset 50 and scaleMultiplier
		// 1 - 100 * 0.00087 = 0.913, so the hilite sits 200 below the camera and bigScl is about
		// 0.648.
		if (height > 110)
		{
			yOffset = (height - 110) * 0.5f;
			scaleMultiplier = 1f - (height - 110) * 0.00087f;
		}

		print("yOffset        : " + yOffset);
		print("scaleMultiplier: " + scaleMultiplier);

		FlashMovieClip myCharacter = activeCharacters[curCharacterId].GetComponent<FlashMovieClip>();

		// spr_refAllFood marks the customer's hand, where the food is carried.
		Transform child = myCharacter.transform.FindChild("spr_refAllFood");
		productDoneHilite.transform.position = buildList[0].transform.position;
		// Only the base is reparented, because each later piece was parented under the previous
		// piece's mc_stackplace, so the whole stack follows it.
		buildList[0].transform.parent = productDoneHilite.transform;
		buildList[0].displayInMovieclip = null;
		productDoneHilite.gameObject.SetActive(true);

		Vector3 cent = Camera.mainCamera.transform.position;
		cent.z = productDoneHilite.transform.position.z;

		cent.y -= (basePos + yOffset);

		iTween.MoveTo(productDoneHilite.gameObject, iTween.Hash("position", cent, "time", 0.4f));

		bigScl *= scaleMultiplier;
		iTween.ScaleTo(buildList[0].gameObject, iTween.Hash("scale", new Vector3(bigScl, bigScl, bigScl), "time", 2.4f));
		productDoneHilite.play("grow");
		productDoneHilite.playQueued("loop");

		confettiChild.Reset();


		bool isSameFood = speechBubbleFood.IsFoodTheSame(buildList);
		// Confetti shows only when the built stack matches the ordered food.
		confettiChild.gameObject.SetActive(isSameFood);

		sndFanfare.Play();
		sndCheer.PlayDelayed(0.2f);
		sndApplause.PlayDelayed(0.8f);

		while (productDoneHilite.isPlaying)
		{
			// The base shadow fades at 10 alpha per second while the hilite animates.
			if (shadowSource.alpha > 0)
				shadowSource.alpha -= Time.deltaTime * 10f;

			yield return null;
		}

		shadowSource.alpha = 0;
		productDoneHilite.play("shrink");

		while (productDoneHilite.isPlaying)
		{
			yield return null;
		}

		// The stack is moved out from under the hilite before the hilite is deactivated, since
		// deactivating it would also hide its children.
		buildList[0].gameObject.transform.parent = productDoneHilite.transform.parent;
		productDoneHilite.gameObject.SetActive(false);

		myCharacter.gotoAndStop("get produkt");


		Vector3 handpos = child.position;
		iTween.MoveTo(buildList[0].gameObject, iTween.Hash("position", handpos, "time", 0.4f));
		iTween.ScaleTo(buildList[0].gameObject, iTween.Hash("scale", new Vector3(orgScl, orgScl, orgScl), "time", 0.4f));
		yield return new WaitForSeconds(0.4f);
		buildList[0].gameObject.transform.parent = rearestMC.transform;
		buildList[0].displayInMovieclip = null;


		myCharacter.play("get produkt");

		Camera.mainCamera.GetComponent<CameraAngles>().GoToPosition(0, 8f);
		myCharacter.playQueued("walkOut");
		// as long as he is walking the last food stuff will follow
		while (myCharacter.isPlaying)
		{
			buildList[0].transform.position = child.transform.position;
			yield return null;
		}

		// and then remove it after having passed the register
		activeCharacters.RemoveAt(0);

		// destroy all assembled food pieces
		while (buildList.Count > 0)
		{
			GameObject.Destroy(buildList[buildList.Count - 1].gameObject);
			buildList.RemoveAt(buildList.Count - 1);
		}

		if (activeCharacters.Count == 0)
			// next scene!
			GotoNextScene();
		else
			state = eGameState.charactersApproaching;
	}

	/// <summary>
	/// Clones the selected menu piece under the current build point and tweens it up 40 units and
	/// then down onto the build location. It adjusts the previous piece's front dup sprites, fades
	/// in the base shadow for a first piece, and then makes the new piece's mc_stackplace the next
	/// build point. Finally it returns to prepareRound with foodBuildStep raised by one and undo
	/// allowed again.
	/// </summary>
	IEnumerator FoodFlyToAssembly()
	{
		mayUndo = false;
		FlashMovieClip replica = ((GameObject)GameObject.Instantiate(menu.HasSelectedItem().gameObject)).GetComponent<FlashMovieClip>();

		replica.gameObject.SetActive(true);

		replica.meshGeneration = FlashDisplayObject.eMeshGenerationType.includeInParent;
		replica.transform.parent = buildParent;
		replica.transform.position = menu.HasSelectedItem().transform.position;
		iTween.MoveTo(replica.gameObject, iTween.Hash("position", buildLocation + new Vector3(0, 40, 0), "time", .2));
		iTween.MoveTo(replica.gameObject, iTween.Hash("position", buildLocation, "time", .3, "delay", .1));

		// generate all the subpieces for this item
		replica.generateCompleteSubhiearcy();

		// look up the piece prior to the current
		FlashMovieClip previousBrick = null;
		// Taken before the replica is added, so it is the piece the new one sits on.
		if (buildList.Count > 0)
			previousBrick = buildList[buildList.Count - 1];


		buildList.Add(replica);

		yield return new WaitForSeconds(.01f);

		// if it isn't the first piece of a burger,
		// toggle the dup-piece sprites to adjust to the new one's settings
		if (previousBrick)
		{
			// make sure replica.curFrame works...

			replica.gotoAndStop((int)replica.curFrame);

			Transform reqdups = replica.transform.FindChild("spr_refRequireFrontDups");

			print(" require dups?? ::  " + reqdups.gameObject.activeSelf);

			// The previous piece shows its spr_dupfront sprites only if the new piece's
			// spr_refRequireFrontDups child is active.
			foreach (FlashSprite fs in previousBrick.spriteChildren)
			{
				if (fs.name.StartsWith("spr_dupfront", System.StringComparison.Ordinal))
				{
					fs.visible = reqdups.gameObject.activeSelf;
				}
			}
		}

		yield return new WaitForSeconds(.1f);

		FlashSoundEventHandler fsh = insideShop.transform.parent.GetComponent<FlashSoundEventHandler>();
		fsh.SoundEventReceived("brickassemble");

		if (buildList.Count == 1)
		{
			// do a base shadow
			shadowSource.transform.position = buildLocation;
			shadowSource.transform.localScale = replica.transform.localScale;
			shadowSource.gotoAndStop((int)replica.curFrame);
			shadowSource.alpha = 0;


			float tim = .5f;
			while (tim > 0)
			{

				yield return null;
				// tim runs from 0.5 down to 0, so alpha climbs from about 0.29 (1 - 0.5 / 0.7)
				// toward 1.
				shadowSource.alpha = 1f - (tim / .7f);
				tim -= Time.deltaTime;

			}

		}
		else
			yield return new WaitForSeconds(.1f);



		// The next picked piece stacks on top of this one.
		buildParent = replica.transform.FindChild("mc_stackplace");
		buildLocation = buildParent.position;


		yield return null;

		// goto stack new product-part..
		state = eGameState.prepareRound;

		foodBuildStep++;

		mayUndo = true;
	}
}
