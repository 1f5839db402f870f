using UnityEngine;
using Xunit;

public class ComponentTests {

	[Fact]
	public void PopLandsOnItsDestinationWithTheLandSound(){
		Engine.Clear();
		FlashAnimationManager fam = SceneKit.Manager("pop");
		fam.gameObject.AddComponent<FlashSoundEventHandler>();
		FlashSprite item = fam.createSprite("blank");
		FlashSprite other = fam.createSprite("blank");
		FlashSprite arrow = fam.createSprite("blank");
		item.transform.position = new Vector3(100, 100, 0);
		arrow.transform.position = new Vector3(300, 500, 0);
		PopItem pop = item.gameObject.AddComponent<PopItem>();
		pop.refDirectionArrows = new FlashSprite[] { arrow };
		pop.family = "burger";
		pop.destinationPosition = new Vector3(600, 200, 0);
		pop.destinationRotation = new Vector3(0, 0, 90);
		int depth = fam.getSpriteDepth(item);

		// After 0.2 seconds the sprite is drawn at the top depth, sprites.Count - 1. After 1
		// second in all it has landed and is back at its old depth.
		pop.PopItemToDestination();
		Engine.Run(0.2f);
		Assert.Equal(fam.sprites.Count - 1, fam.getSpriteDepth(item));
		Engine.Run(0.8f);

		// The precision argument 3 means three decimal places, so the distance must round to
		// 0.000.
		Assert.Equal(0, Vector3.Distance(pop.destinationPosition, item.transform.position), 3);
		Assert.Equal(90, item.transform.eulerAngles.z, 3);
		// The tween component has removed itself once the move ended.
		Assert.Null(item.GetComponent<iTween>());
		Assert.Equal(depth, fam.getSpriteDepth(item));
		AudioSource sound = fam.GetComponent<AudioSource>();
		// The clip name is "land" followed by the family, here "burger".
		Assert.Equal("landburger", sound.clip.name);
		Assert.True(sound.isPlaying);
	}

	[Fact]
	public void ClickPlaysTheLabelOrElseTheClipFromItsStart(){
		Player.Start(null);
		Engine.Run(0.5f);
		FlashMovieClip clip = GameObject.Find("ShopAnim").GetComponent<FlashMovieClip>();
		Player.Command("tap ShopAnim");
		Assert.Equal("wave", clip.currentLabel);
		Assert.True(clip.isPlaying);

		clip.GetComponent<PlayAnimOnClick>().anim_frame = "";
		// Stops at the last frame, so restarting near frame 0 below shows that the clip played
		// from its start and not on from where it stood.
		clip.gotoAndStop(clip.numFrames - 1);
		Player.Command("tap ShopAnim");
		Assert.True(clip.isPlaying);
		Assert.True(clip.curFrame < 3);
	}

	[Fact]
	public void FiveFingersShowTheVersionAndFourHideIt(){
		Player.Start(null);
		Engine.Step();
		GameObject version = Object.FindObjectOfType<VersionNumberDisplay>().gameObject;
		Assert.Equal(FenlatiaCinema.VIDEODLC_VERSION.ToString(), version.GetComponent<TextMesh>().text);
		MeshRenderer shown = version.GetComponent<MeshRenderer>();
		for(int i = 0; i < 5; i++)
			Engine.Press(i, new Vector2(10 + 10 * i, 10));
		Engine.Step();
		Assert.True(shown.enabled);
		Engine.Release(4);
		Engine.Step();
		// The text is hidden again two steps after one of the five fingers is lifted.
		Engine.Step();
		Assert.False(shown.enabled);
	}
}
