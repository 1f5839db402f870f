/*
 * xUnit tests that drive the shop scenes through text commands to `Player` ("wait", "tap", "key")
 * and check clip labels, game state, the loaded level and the music. `Boot` restarts the player
 * and swaps chosen entries in `Engine.Scenes` for closures that append the scene name to the
 * shared `asked` list. A test can then see which scene changes were requested, and in what order,
 * without loading them. The last test skips `Player`, feeds raw finger presses to `Engine` and
 * steps frames by hand to check how `Utils` tracks touches.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class OutsideTests {

	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts with an empty list.
	/// </summary>
	List<string> asked = new List<string>();

	// Starts the player; the scenes named in `away` only note that they were asked for.
	void Boot(string scene, params string[] away){
		Player.Start(scene);
		foreach(string name in away){
			// Each lambda captures its own `n`, so every replaced scene records its own name.
			string n = name;
			Engine.Scenes[n] = () => asked.Add(n);
		}
	}

	static FlashMovieClip Clip(string name){
		// If no object has that name, `Find` returns null and the test fails with a
		// NullReferenceException.
		return GameObject.Find(name).GetComponent<FlashMovieClip>();
	}

	static void Run(params string[] commands){
		// Commands run strictly in the given order, so "wait" steps time between the taps around
		// it.
		foreach(string c in commands)
			Player.Command(c);
	}

	[Fact]
	public void BootFadesInStartsTheSessionAndLoadsTheShopOrTheGivenScene(){
		// Cleared first so the assertion further down shows that this boot set it.
		PelraVex.sessionStarted = false;
		// With no scene given, the boot is expected to end in `020_shopOutside` after about two
		// seconds.
		Boot(null);
		Run("wait 1");
		Assert.Equal(Main.eFenlatiaGameState.doingstuff, Main.main.state);
		Assert.Equal("in", Clip("greenFadeLayer").currentLabel);
		Run("wait 1");
		Assert.Equal(Main.eFenlatiaGameState.splash, Main.main.state);
		Assert.Equal("out", Clip("greenFadeLayer").currentLabel);
		Assert.Equal("fadeout", Clip("icons").currentLabel);
		Assert.True(PelraVex.sessionStarted);
		Assert.Equal("020_shopOutside", Application.loadedLevelName);
		Assert.IsType<GameShopOutside>(Main.main.curGameScene);

		// A second boot with a named scene must replace the shop entirely, leaving no
		// `GameShopOutside` behind.
		Boot("060_shutDown");
		Run("wait 2");
		Assert.Equal("060_shutDown", Application.loadedLevelName);
		Assert.IsType<GameShopOutsideCloseDown>(Main.main.curGameScene);
		Assert.Null(Object.FindObjectOfType<GameShopOutside>());
	}

	[Fact]
	public void ShopOpensFromTheSplashToTheDeliveryGoingIn(){
		Boot(null, "030_placeGoodsInsideShop");
		Run("wait 2", "tap mc_btnStartAnim", "wait 5");
		Assert.Equal("solopgang", Clip("Sky").currentLabel);
		Assert.NotNull(GameObject.Find("backarrow"));

		Run("tap FoodButton1", "wait 2");
		Assert.Equal("is", FoodConfigurator.curGroupName);
		Assert.Equal(36, FoodConfigurator.minFrame);
		Assert.Equal(22, FoodConfigurator.allPieces.Length);
		// Tapping food button 1 stores 1 as the selection, and the roof sign shows frame 1.
		Assert.Equal(1, Main.main.lastSelId);
		Assert.Equal(1, (int)Clip("RoofSignFood").curFrame);
		Assert.Equal("disappear", Clip("FoodButton1").currentLabel);
		Assert.Equal("fadeout", Clip("FoodButton2").currentLabel);

		Run("tap Parasol", "tap Door", "wait 2.5");
		Assert.Equal("open", Clip("Parasol").currentLabel);
		Assert.Equal("open", Clip("FrontSign").currentLabel);
		Assert.True(GameObject.Find("Delivery").GetComponent<Hintable>().IsActive);
		// Opening the parasol and door only activates the delivery hint; no scene change has been
		// requested yet.
		Assert.Empty(asked);

		Run("tap Delivery", "wait 2");
		Assert.Equal(new[] { "030_placeGoodsInsideShop" }, asked);
	}

	[Fact]
	public void StartPlaysTheIntroOnceAndThenTheShopLoop(){
		Boot(null);
		Run("wait 2", "tap mc_btnStartAnim", "wait 1");
		AudioSource music = GameObject.Find("MusicSauce").GetComponent<AudioSource>();
		Assert.Equal("intro", music.clip.name);
		Assert.True(music.isPlaying);
		Assert.False(music.loop);

		// Eight seconds later the one-shot intro has given way to the looping shop track.
		Run("wait 8");
		Assert.Equal("shoploop", music.clip.name);
		Assert.True(music.isPlaying);
		Assert.True(music.loop);
	}

	[Fact]
	public void BackArrowReturnsTheShopToItsSplashAndEscapeLeavesTheShutDownForTheCleanup(){
		Boot(null);
		Run("wait 2", "tap mc_btnStartAnim", "wait 5", "tap backarrow", "wait 1");
		Assert.Null(GameObject.Find("backarrow"));
		Assert.Equal("in", Clip("Splash").currentLabel);
		Assert.True(Clip("Splash").isPlaying);
		Assert.Equal("nat", Clip("Sky").currentLabel);
		Run("tap mc_btnStartAnim", "wait 1");
		Assert.Equal("fadeout", Clip("Splash").currentLabel);
		// Back while a food button's sequence runs: that sequence ends with the reset.
		Run("wait 5", "tap FoodButton0", "wait 0.3", "tap backarrow", "wait 3", "tap Parasol");
		Assert.Equal("in", Clip("Splash").currentLabel);
		Assert.Equal("lukket", Clip("Parasol").currentLabel);

		// Only the cleanup scene is replaced, so Escape on the shutdown screen shows up as a
		// request for it.
		Boot("060_shutDown", "050_cleanupInsideShop");
		Run("wait 2", "key Escape", "wait 1");
		Assert.Equal(new[] { "050_cleanupInsideShop" }, asked);
	}

	[Fact]
	public void TVButtonOnTheSplashGoesToTheCinema(){
		Boot(null, "CinemaScene");
		Run("wait 2", "tap TVButton", "wait 1.5");
		Assert.Equal(new[] { "CinemaScene" }, asked);
	}

	[Fact]
	public void ShutDownShowsTheChosenFoodAndTheFourthTouchClosesTheShop(){
		Boot("060_shutDown", "020_shopOutside");
		// Set after the boot but before the wait, so the sign must read the selection after this
		// point.
		Main.main.lastSelId = 2;
		Run("wait 2");
		Assert.Equal(2, (int)Clip("RoofSignFood").curFrame);

		// Three touches and seven seconds still leave `asked` empty; only the fourth touch sets
		// the sunset and ends in the request.
		Run("tap Parasol", "tap Door", "tap Delivery", "wait 7");
		Assert.Empty(asked);
		Run("tap Parasol", "wait 3");
		Assert.Equal("solnedgang", Clip("Sky").currentLabel);
		Run("wait 4");
		Assert.Equal(new[] { "020_shopOutside" }, asked);
	}

	[Fact]
	public void SleepCheckCancelsTheSceneChange(){
		Boot(null, "CinemaScene");
		Run("wait 2");
		// With sleeping set, the TV tap must request no scene at all.
		CrossPromotionController.Instance.sleeping = true;
		Run("tap TVButton", "wait 1.5");
		Assert.Empty(asked);
	}

	[Fact]
	public void HintPointsAtTheActiveHintableAfterIdleSeconds(){
		Boot(null);
		// Five idle seconds leave the pointer hidden; it shows within the next 1.5.
		Run("wait 2", "tap mc_btnStartAnim", "wait 5", "tap FoodButton0", "wait 2", "wait 3");
		Transform pointer = Object.FindObjectOfType<Hint>().pointer.transform;
		Assert.False(pointer.gameObject.activeSelf);
		Run("wait 1.5");
		Assert.True(pointer.gameObject.activeSelf);
		Assert.Equal(GameObject.Find("Parasol").transform.position.x, pointer.position.x);
		Run("tap Parasol", "wait 4.5");
		Assert.Equal(GameObject.Find("Door").transform.position.x, pointer.position.x);
	}

	[Fact]
	public void UtilTouchFollowsItsOwnFingerUntilItIsLifted(){
		// Clears earlier presses so finger ids 0 and 1 start fresh.
		Engine.Clear();
		Engine.Press(0, new Vector2(10, 10));
		Engine.Press(1, new Vector2(500, 500));
		Engine.Step();
		Assert.Equal(2, Utils.GetNumInputPoints());
		Assert.True(Utils.GetInputPointDown(1));
		Utils.UtilTouch touch = Utils.GetTouch(1);
		Assert.Equal(TouchPhase.Began, touch.myTouch.phase);

		Engine.Release(0);
		Engine.Move(1, new Vector2(600, 400));
		Engine.Step();
		// Two steps let finger 0's release take effect, so the count falls from 2 to 1.
		Engine.Step();
		Assert.Equal(1, Utils.GetNumInputPoints());
		Assert.False(Utils.GetInputPointDown(0));
		Assert.False(touch.GetUp());
		// The touch fetched earlier still follows finger 1 to (600, 400).
		Assert.Equal(new Vector2(600, 400), touch.GetPoint());

		Engine.Release(1);
		Engine.Step();
		Assert.True(touch.GetUp());
	}
}
