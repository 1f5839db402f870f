/*
 * Drives the "040_makeFood" scene through player commands and engine steps, then asserts on the
 * live GameShopInside. Order starts the scene, taps all three windows and waits with WaitForTray
 * until menu.mayClick opens the tray. Tests then build a stack with Place, tap pieces off it, or
 * run until customers leave. Every wait loop has a step cap, so a stuck scene fails its assert
 * instead of hanging. xUnit builds a new instance for each test, so the constructor resets the
 * static food subset before every test.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MakeFoodTests {

	// The chosen food group is static and outlives a scene; each test starts with the burger.
	public MakeFoodTests(){
		FoodConfigurator.SetFoodSubset(0);
	}

	/// <summary>
	/// Looks the scene up again on each call instead of keeping a reference.
	/// </summary>
	static GameShopInside Scene(){
		return UnityEngine.Object.FindObjectOfType<GameShopInside>();
	}

	// Starts "040_makeFood", touches its windows and runs until the front customer has ordered
	// and the tray waits for the first piece.
	static GameShopInside Order(){
		Player.Start("040_makeFood");
		Engine.Run(0.5f);
		for(int i = 0; i < 3; i++)
			Player.Command("tap Window" + i);
		WaitForTray();
		return Scene();
	}

	static void WaitForTray(){
		for(int i = 0; i < 900 && !Scene().menu.mayClick; i++)
			Engine.Step();
		Assert.True(Scene().menu.mayClick);
	}

	// The tray piece of a piece id, named as the tray names it.
	static GameObject Piece(int id){
		// Tray names count from minFrame, so id minFrame+1 gives "food 1".
		return GameObject.Find("food " + (id - FoodConfigurator.minFrame));
	}

	// Drags a piece to the build place with the player's drag, and lets it fly in.
	static void Place(GameObject piece){
		// The name is quoted because tray names contain a space.
		Player.Command("drag \"" + piece.name + "\" BuildPlace");
		Engine.Run(1f);
	}

	static void Tap(GameObject go){
		// One step between press and release lets the scene see the press on its own frame.
		Engine.Press(0, Engine.ScreenPointOf(go));
		Engine.Step();
		Engine.Release(0);
		Engine.Run(0.5f);
	}

	static int OrderedPiece(int layer){
		// A layer's current frame in the speech bubble is the piece id ordered for that layer.
		return (int)Scene().speechBubbleFood.layers[layer].curFrame;
	}

	static void RunUntilServed(int customersLeft){
		// Stops as soon as the customer count falls to customersLeft, with a cap of 1200 steps.
		for(int i = 0; i < 1200 && Scene().activeCharacters.Count > customersLeft; i++)
			Engine.Step();
		Assert.Equal(customersLeft, Scene().activeCharacters.Count);
	}

	[Fact]
	public void TouchingAllWindowsCallsTheFirstCustomerWhoOrders(){
		Player.Start("040_makeFood");
		Engine.Run(0.5f);
		Player.Command("tap Window0");
		Player.Command("tap Window1");
		Engine.Run(2f);
		GameShopInside scene = Scene();
		// With only two windows touched, no customer has moved past the semi state.
		Assert.All(scene.activeCharacters, c => Assert.Equal(BuyingCharacter.eCharacterState.semi, c.state));

		Player.Command("tap Window2");
		WaitForTray();
		BuyingCharacter front = scene.activeCharacters[0];
		Assert.Equal(BuyingCharacter.eCharacterState.readyToOrder, front.state);
		// The ordering customer stands at slot 3 and the next one queues at slot 2.
		Assert.Equal(3, front.destinationPosition);
		Assert.Equal(front.slots[3], front.transform.localPosition);
		Assert.Equal(2, scene.activeCharacters[1].destinationPosition);
		Assert.True(scene.speechBubbleFood.gameObject.activeSelf);
		Assert.Equal("start", scene.speechBubble.currentLabel);
		for(int i = 0; i < scene.speechBubbleFood.layerCount; i++)
			Assert.Contains(OrderedPiece(i), FoodConfigurator.allPieces);
	}

	[Fact]
	public void PlacedPiecesStackEachOnTheStackplaceOfTheOneBelow(){
		GameShopInside scene = Order();
		Place(Piece(1));
		Place(Piece(2));

		Assert.Equal(2, scene.buildList.Count);
		// buildList keeps placement order, and each piece's frame is its id.
		Assert.Equal(new int[] { 1, 2 }, scene.buildList.ConvertAll(f => (int)f.curFrame));
		Assert.Equal(scene.buildRoot, scene.buildList[0].transform.parent);
		Assert.Equal(scene.buildRoot.position, scene.buildList[0].transform.position);
		Transform stackplace = scene.buildList[0].transform.FindChild("mc_stackplace");
		Assert.Equal(stackplace, scene.buildList[1].transform.parent);
		Assert.Equal(stackplace.position, scene.buildList[1].transform.position);
		Assert.True(stackplace.position.y > scene.buildRoot.position.y);
		// Piece 2 asks for the front duplicates of piece 1 below it.
		Assert.True(scene.buildList[0].transform.FindChild("spr_dupfront1").GetComponent<FlashSprite>().visible);
	}

	[Fact]
	public void TappingTheStackTakesItsLastPieceOff(){
		GameShopInside scene = Order();
		Place(Piece(3));
		Place(Piece(4));
		FlashMovieClip top = scene.buildList[1];

		// The bottom piece is tapped, yet the piece that leaves is the last one placed.
		Tap(scene.buildList[0].gameObject);
		Assert.Single(scene.buildList);
		// The removed piece flies up and away from the stack.
		Assert.True(top.transform.position.y > 700);

		Place(Piece(5));
		Assert.Equal(2, scene.buildList.Count);
		Assert.Equal(scene.buildList[0].transform.FindChild("mc_stackplace"), scene.buildList[1].transform.parent);
	}

	[Fact]
	public void MatchingOrderGetsConfettiAndTheCustomerWalksOutWithIt(){
		GameShopInside scene = Order();
		BuyingCharacter customer = scene.activeCharacters[0];
		for(int i = 0; i < scene.speechBubbleFood.layerCount; i++)
			Place(Piece(OrderedPiece(i)));
		Engine.Run(1.5f);
		Assert.True(scene.confettiChild.gameObject.activeSelf);
		Assert.True(scene.confettiChild.GetComponent<FlashMovieClip>().isPlaying);

		FlashMovieClip clip = customer.GetComponent<FlashMovieClip>();
		// Steps at most 600 times until the customer clip reaches its walkOut label.
		for(int i = 0; i < 600 && clip.currentLabel != "walkOut"; i++)
			Engine.Step();
		Vector3 atCounter = customer.transform.position;
		Engine.Run(0.3f);
		Assert.True(customer.transform.position.x > atCounter.x);
		// The finished stack rides along at the customer's spr_refAllFood point.
		Assert.Equal(customer.transform.FindChild("spr_refAllFood").position, scene.buildList[0].transform.position);

		RunUntilServed(2);
		Assert.Empty(scene.buildList);
		Assert.NotSame(customer, scene.activeCharacters[0]);
	}

	[Fact]
	public void WrongOrdersGetNoConfettiAndAfterTheThirdCustomerTheSceneMovesOn(){
		// The level change is only seen in console output, so it is captured here and restored in
		// finally.
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try {
			GameShopInside scene = Order();
			for(int customer = 3; customer > 0; customer--){
				// Picks a piece different from the first ordered layer: if layer 0 ordered 0, it
				// uses 1, otherwise 0.
				int wrong = OrderedPiece(0) == 0 ? 1 : 0;
				for(int i = 0; i < scene.speechBubbleFood.layerCount; i++)
					Place(Piece(wrong));
				Engine.Run(1.5f);
				Assert.False(scene.confettiChild.gameObject.activeSelf);
				RunUntilServed(customer - 1);
				// Only customers still to come need a tray; after the third one the scene is left
				// to change level.
				if(customer > 1)
					WaitForTray();
			}
			Engine.Run(1f);
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("Level '050_cleanupInsideShop'", log.ToString());
	}

	[Fact]
	public void DeadEndPieceEndsTheOrderEarly(){
		// With subset 2, the minFrame+1 piece keeps the order open and the minFrame+9 piece ends
		// it after two pieces.
		FoodConfigurator.SetFoodSubset(2);
		GameShopInside scene = Order();
		Place(Piece(FoodConfigurator.minFrame + 1));
		Assert.Equal(BuyingCharacter.eCharacterState.readyToOrder, scene.activeCharacters[0].state);
		Place(Piece(FoodConfigurator.minFrame + 9));
		Assert.Equal(2, scene.buildList.Count);
		Assert.Equal(BuyingCharacter.eCharacterState.finished, scene.activeCharacters[0].state);
		Assert.False(scene.menu.mayClick);
	}

	[Theory]
	[InlineData(1, 23, 28)]
	[InlineData(2, 9, 21)]
	public void OrdersPutADeadEndPieceOnlyOnTop(int subset, int deadEnd, int otherDeadEnd){
		FoodConfigurator.SetFoodSubset(subset);
		FoodConfigurator food = Order().speechBubbleFood;
		// Regenerates 200 orders and checks every layer except the top one, with ids offset by
		// minFrame.
		for(int n = 0; n < 200; n++){
			food.GenerateRandomFood();
			for(int i = 0; i < food.layerCount - 1; i++)
				Assert.DoesNotContain(OrderedPiece(i) - FoodConfigurator.minFrame, new int[] { deadEnd, otherDeadEnd });
		}
	}
}
