using UnityEngine;

/// <summary>
/// "040_makeFood": the shop inside with its windows, the counter, the fridge with the tray and the
/// build place; and one scene per customer, loaded additively. The camera's position 0 looks at the
/// counter, position 2 at the fridge and the build place.
/// </summary>
public static class MakeFoodScene {

	public static readonly string[] Characters = { "Girl", "Boy", "Grandpa" };

	public static void Register(){
		Engine.Scenes["040_makeFood"] = Build;
		foreach(string name in Characters){
			string n = name;
			Engine.Scenes[n] = () => BuildCharacter(n);
		}
	}

	static void Build(){
		FlashAnimationManager fam = SceneKit.Manager("FlashAnimation_040_makeFood");
		fam.gameObject.AddComponent<FlashSoundEventHandler>();

		GameObject cam = new GameObject("Camera040");
		cam.tag = "MainCamera";
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 384;
		CameraAngles angles = cam.AddComponent<CameraAngles>();
		angles.positions = new Vector3[] { new Vector3(512, 384, -500), new Vector3(656, 384, -500), new Vector3(800, 384, -500) };
		cam.transform.position = angles.positions[0];

		GameShopInside scene = new GameObject("GameShopInside").AddComponent<GameShopInside>();
		scene.music = "shoploop";
		scene.availableCharacters = Characters;
		scene.insideShop = SceneKit.Clip(fam, "inside_shop", "InsideShop", new Vector3(512, 384, 20));
		scene.windows = new AnimationOnTouch[3];
		for(int i = 0; i < 3; i++)
			scene.windows[i] = SceneKit.Clip(fam, "inside_window", "Window" + i, new Vector3(200 + 312 * i, 620, 10), true).gameObject.AddComponent<AnimationOnTouch>();

		scene.speechBubble = SceneKit.Clip(fam, "inside_speechbubble", "SpeechBubble", new Vector3(780, 540, -5));
		FoodConfigurator order = SceneKit.Child(new GameObject("SpeechBubbleFood").AddComponent<FoodConfigurator>(), scene.speechBubble.transform, new Vector3(0, -30, -1));
		order.layers = new FlashMovieClip[3];
		for(int i = 0; i < 3; i++)
			order.layers[i] = SceneKit.Child(SceneKit.Clip(fam, "inside_food", "OrderLayer" + i, Vector3.zero), order.transform, new Vector3(0, 25 * i, -i));
		scene.speechBubbleFood = order;

		scene.menu = BuildMenu(fam);
		scene.fridgeDoorAnim = SceneKit.Clip(fam, "inside_fridgedoor", "FridgeDoor", new Vector3(550, 384, -1));
		scene.buildRoot = new GameObject("BuildRoot").transform;
		scene.buildRoot.parent = scene.insideShop.transform;
		scene.buildRoot.position = new Vector3(1000, 200, -3);
		scene.shadowSource = SceneKit.Clip(fam, "inside_food", "ShadowSource", new Vector3(1000, 200, -2));
		scene.productDoneHilite = SceneKit.Clip(fam, "inside_hilite", "ProductDoneHilite", new Vector3(800, 384, -8));
		scene.rearestMC = SceneKit.Clip(fam, "inside_rearest", "Rearest", new Vector3(512, 384, -9));
		scene.confettiChild = SceneKit.Clip(fam, "inside_confetti", "Confetti", new Vector3(800, 500, -10)).gameObject.AddComponent<Confetti>();
		scene.confettiChild.gameObject.SetActive(false);
		scene.sndCheer = new GameObject("SndCheer").AddComponent<AudioSource>();
		scene.sndApplause = new GameObject("SndApplause").AddComponent<AudioSource>();
		scene.sndFanfare = new GameObject("SndFanfare").AddComponent<AudioSource>();
	}

	// The tray in the fridge: one slot and one shadow for each piece of the largest group, five
	// to a row, scrolling with the tray; the build place right of the fridge.
	static MenuBar BuildMenu(FlashAnimationManager fam){
		MenuBar menu = SceneKit.Clip(fam, "inside_menubar", "Menu", new Vector3(550, 384, 0)).gameObject.AddComponent<MenuBar>();
		menu.fridgeScrollBg = SceneKit.Clip(fam, "inside_fridgebg", "FridgeScrollBg", new Vector3(550, 384, 30), true);
		menu.fridgeScrollBg.GetComponent<BoxCollider>().size = new Vector3(500, 768, 1);
		menu.tray = SceneKit.Clip(fam, "inside_tray", "Tray", new Vector3(550, 260, 0));
		menu.foodOrig = SceneKit.Clip(fam, "inside_food", "FoodOrig", new Vector3(550, 260, -2));
		menu.foodOrig.transform.parent = menu.tray.transform;
		menu.fingerHelp = SceneKit.Clip(fam, "inside_fingerhelp", "FingerHelp", new Vector3(650, 300, -6));
		int slots = 30;
		menu.possiblePositions = new Transform[slots];
		menu.trayShadows = new FlashMovieClip[slots];
		for(int i = 0; i < slots; i++){
			Vector3 local = new Vector3(-200 + 100 * (i % 5), -110 * (i / 5), -2);
			menu.possiblePositions[i] = SceneKit.Child(new GameObject("Slot" + i).transform, menu.tray.transform, local);
			menu.trayShadows[i] = SceneKit.Child(SceneKit.Clip(fam, "inside_food", "TrayShadow" + i, Vector3.zero), menu.tray.transform, local + new Vector3(6, -6, 1));
		}
		menu.buildPlace = new GameObject("BuildPlace").transform;
		menu.buildPlace.position = new Vector3(1000, 200, -3);
		return menu;
	}

	// A customer's scene: its clip at the door with the hand the food is given to, and the counter
	// slots it may walk to (3 is the front one).
	static void BuildCharacter(string name){
		FlashAnimationManager fam = SceneKit.Manager("FlashAnimation_040_Counter_" + name + "_animation");
		FlashMovieClip clip = SceneKit.Clip(fam, "inside_customer", name, new Vector3(900, 230, 0));
		SceneKit.Child(new GameObject("spr_refAllFood").transform, clip.transform, new Vector3(-40, 60, -1));
		BuyingCharacter bc = clip.gameObject.AddComponent<BuyingCharacter>();
		bc.slots = new Vector3[] { Vector3.zero, new Vector3(300, 230, 0), new Vector3(450, 230, 0), new Vector3(600, 230, 0) };
	}
}
