/*
 * Registers builders for "020_shopOutside" and "060_shutDown". Each builds its scene script and
 * calls BuildShopFront, which fills the shared fields by name through Set, then adds its own
 * parts. The 020 scene gets hints, a tap animation, a start button and the TV button. The 060
 * scene makes five front pieces play on touch. Set also fills Main's fields for Player.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// The two scenes outside the shop: "020_shopOutside" (morning, opening the shop) and
/// "060_shutDown" (evening, closing it), on one shop front.
/// </summary>
public static class OutsideScenes {

	public static void Register(){
		Engine.Scenes["020_shopOutside"] = BuildShopOutside;
		Engine.Scenes["060_shutDown"] = BuildShutDown;
	}

	static void BuildShopOutside(){
		FlashAnimationManager fam = SceneKit.Manager("FlashAnimation_020_shopOutside");
		GameShopOutside scene = new GameObject("GameShopOutside").AddComponent<GameShopOutside>();
		scene.music = "intro";
		scene.musicB = "shoploop";
		BuildShopFront(scene, fam);
		// Only the parasol's Hintable is set active here. The door's and delivery's keep their
		// default.
		scene.mcParasol.gameObject.AddComponent<Hintable>().IsActive = true;
		scene.mcDoor.gameObject.AddComponent<Hintable>();
		scene.mcDelivery.gameObject.AddComponent<Hintable>();
		scene.mcAnim.gameObject.AddComponent<PlayAnimOnClick>().anim_frame = "wave";
		// The start button is tappable but is stored on no field, so it is kept only in the
		// hierarchy under this name.
		SceneKit.Clip(fam, "shop_startbutton", "mc_btnStartAnim", new Vector3(512, 300, -1), true);
		scene.TVButtonHolder = SceneKit.Clip(fam, "shop_tvholder", "TVButtonHolder", new Vector3(900, 650, 0));
		scene.TVButton = SceneKit.Clip(fam, "shop_tvbutton", "TVButton", new Vector3(900, 650, -1), true);
		scene.hintPF = new GameObject("Hint").AddComponent<Hint>();
		scene.hintPF.pointer = SceneKit.Clip(fam, "shop_hintpointer", "HintPointer", new Vector3(0, 0, -2));
		// The hint pointer starts hidden.
		scene.hintPF.pointer.gameObject.SetActive(false);
	}

	static void BuildShutDown(){
		FlashAnimationManager fam = SceneKit.Manager("FlashAnimation_060_shutDown");
		GameShopOutsideCloseDown scene = new GameObject("GameShopOutsideCloseDown").AddComponent<GameShopOutsideCloseDown>();
		BuildShopFront(scene, fam);
		// This must come after BuildShopFront, which fills these fields. Before that call they
		// would be null.
		foreach(FlashMovieClip fmc in new FlashMovieClip[] { scene.mcParasol, scene.mcDoor, scene.mcDelivery, scene.mcSignInFrontOfShop, scene.mcWindow })
			fmc.gameObject.AddComponent<AnimationOnTouch>();
	}

	// The pieces both scene scripts hold, set on their fields of the same names.
	static void BuildShopFront(GameBase scene, FlashAnimationManager fam){
		// Every name passed to Set must be a field of the scene's type. If it is not, GetField
		// returns null and the SetValue call throws.
		Set(scene, "mcSky", SceneKit.Clip(fam, "shop_sky", "Sky", new Vector3(512, 600, 5)));
		Set(scene, "mcWindow", SceneKit.Clip(fam, "shop_window", "Window", new Vector3(760, 360, 0), true));
		Set(scene, "mcSignInFrontOfShop", SceneKit.Clip(fam, "shop_frontsign", "FrontSign", new Vector3(400, 150, 0), true));
		Set(scene, "mcParasol", SceneKit.Clip(fam, "shop_parasol", "Parasol", new Vector3(250, 300, 0), true));
		Set(scene, "mcDoor", SceneKit.Clip(fam, "shop_door", "Door", new Vector3(600, 180, 0), true));
		Set(scene, "mcDelivery", SceneKit.Clip(fam, "shop_delivery", "Delivery", new Vector3(850, 180, -1), true));
		Set(scene, "mcAnim", SceneKit.Clip(fam, "shop_anim", "ShopAnim", new Vector3(120, 130, 0), true));
		FlashMovieClip roofSign = SceneKit.Clip(fam, "shop_roofsign", "RoofSign", new Vector3(512, 660, 0));
		// Setting parent keeps the world position. Placed at 512,660,-1 beside the sign at
		// 512,660,0, the food ends at local 0,0,-1 on the sign.
		SceneKit.Clip(fam, "shop_roofsignfood", "RoofSignFood", new Vector3(512, 660, -1)).transform.parent = roofSign.transform;
		Set(scene, "roofSign", roofSign);
		FlashMovieClip[] buttons = new FlashMovieClip[3];
		for(int i = 0; i < 3; i++)
			buttons[i] = SceneKit.Clip(fam, "shop_foodbutton", "FoodButton" + i, new Vector3(300 + 212 * i, 480, -1), true);
		Set(scene, "mcFoodButtons", buttons);
		Set(scene, "mcSplash", SceneKit.Clip(fam, "shop_splash", "Splash", new Vector3(512, 384, -1)));
	}

	// Sets a field as the engine's scene data would, private ones too.
	public static void Set(object target, string field, object value){
		// GetField searches instance fields of the runtime type. A private field declared on a
		// base class is not found, and neither is a static one.
		target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}
}
