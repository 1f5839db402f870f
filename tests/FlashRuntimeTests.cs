/*
 * Exercises the Flash animation runtime: reading XML and binary animation data into sequences,
 * playing, looping and queueing labels, playing sounds on labels, and building meshes, bounds and
 * colliders. Anim clears the engine and loads the fixture Xml into a manager on the placeholder
 * atlas. SceneKit.Clip then makes a clip from it, and Frames advances the engine one step per
 * frame.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class FlashRuntimeTests {

	/// <summary>
	/// A zero angle and zero skew, shared by every sprite in the fixture.
	/// </summary>
	const string Pose = " angle=\"0\" skewx=\"0\" skewy=\"0\"";

	// "main": 10 frames; "bg" spans all of them, the nested "dot" (half size, at 100,50) frames
	// 0-4. Labels: a 0, sound_landburger 2, b 5, c 8.
	const string Xml = "<animation>" +
		"<sequence name=\"dot\"><frame num=\"0\"><sprite spritename=\"blank\" instancename=\"d\" alpha=\"1\" posx=\"0\" posy=\"0\" scalex=\"0.5\" scaley=\"0.5\" z=\"0\" framespan=\"1\"" + Pose + "/></frame></sequence>" +
		"<sequence name=\"main\">" +
		"<frame num=\"0\" label=\"a\"><sprite spritename=\"blank\" instancename=\"bg\" alpha=\"1\" posx=\"0\" posy=\"0\" scalex=\"1\" scaley=\"1\" z=\"0\" framespan=\"10\"" + Pose + "/>" +
		"<subsequence name=\"dot\" posx=\"100\" posy=\"-50\" scalex=\"1\" scaley=\"1\" z=\"1\" framespan=\"5\"" + Pose + "/></frame>" +
		"<frame num=\"1\"/><frame num=\"2\" label=\"sound_landburger\"/><frame num=\"3\"/><frame num=\"4\"/>" +
		"<frame num=\"5\" label=\"b\"/><frame num=\"6\"/><frame num=\"7\"/><frame num=\"8\" label=\"c\"/><frame num=\"9\"/>" +
		"</sequence></animation>";

	// The player's manager on the placeholder atlas, reading the fixture animation.
	static FlashAnimationManager Anim(){
		Engine.Clear();
		FlashAnimationManager fam = SceneKit.Manager("anim");
		fam.animationxml = new TextAsset(Xml);
		fam.ReadXMLAnimation(true);
		return fam;
	}

	/// <summary>
	/// Each engine step advances the clips by one frame.
	/// </summary>
	static void Frames(int n){
		for (int i = 0; i < n; i++)
			Engine.Step();
	}

	[Fact]
	public void XmlAnimationSpansFramesAndPlaysALabelToItsEnd(){
		FlashAnimationManager fam = Anim();
		FlashAnimationManager.FlashAnimationSequence main = fam.getSequence("main");
		Assert.Equal(10, main.frames.Length);
		// Frame 4 still has bg and the nested dot, whose framespan is 5. Frame 5 has only bg.
		Assert.Equal(2, main.frames[4].sprites.Length);
		Assert.Single(main.frames[5].sprites);
		// The nested sprite refers to the same sequence object that getSequence("dot") returns,
		// not to a copy.
		Assert.Same(fam.getSequence("dot"), main.frames[4].sprites[1].subsequence);

		FlashMovieClip clip = SceneKit.Clip(fam, "main", "m", Vector3.zero);
		clip.play("a");
		Frames(4);
		Assert.True(clip.isPlaying);
		Assert.Equal(2, (int)clip.curFrame);
		Frames(8);
		Assert.False(clip.isPlaying);
		// Label a ends at frame 4, the frame before b, so the sound label at frame 2 does not cut
		// it short.
		Assert.Equal(4, (int)clip.curFrame);
		Assert.Equal("a", clip.currentLabel);
	}

	[Fact]
	public void CompressedAnimationIsRead(){
		Engine.Clear();
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(3); w.Write(1); w.Write("comp"); w.Write(3);
		string[] labels = { "go", "", "end" };
		for (int f = 0; f < 3; f++)
		{
			w.Write(labels[f]); w.Write(f); w.Write(f == 0 ? 1 : 0);
			if (f > 0)
				continue;
			w.Write((int)TPSpriteManager.TPSprite.eSpriteType.sprite); w.Write("blank"); w.Write("bg");
			w.Write(10f); w.Write(20f); w.Write(0f); w.Write(1f); w.Write(1f); w.Write(0f); w.Write(0f);
			w.Write(0); w.Write(3); w.Write(1f); w.Write("");
		}
		GameObject go = new GameObject("anim");
		// The components are added and the assets set while the object is inactive, so the manager
		// sees its atlas and data when it is activated.
		go.SetActive(false);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		FlashAnimationManager fam = go.AddComponent<FlashAnimationManager>();
		fam.atlasData = (TextAsset)Resources.Load("placeholder_atlas");
		fam.animationcomp = new TextAsset(ms.ToArray());
		go.SetActive(true);

		FlashAnimationManager.FlashAnimationSequence seq = fam.getSequence("comp");
		Assert.Equal(3, seq.frames.Length);
		// The sprite written only for frame 0 is expected to still be shown at frame 2.
		Assert.Equal("bg", seq.frames[2].sprites[0].instanceName);
		Assert.NotNull(seq.frames[2].sprites[0].info);

		FlashMovieClip clip = fam.createMovieClip("comp");
		clip.gotoAndStop("end");
		Frames(1);
		Assert.Equal(2, (int)clip.curFrame);
		// The bounds are centred on the position (10, 20) written for bg.
		Assert.Equal(new Vector3(10, 20, 0), clip.getBounds().center);
	}

	[Fact]
	public void LabelRangesLoopAndQueue(){
		FlashMovieClip clip = SceneKit.Clip(Anim(), "main", "m", Vector3.zero);
		FlashMovieClip.LabelRange a = clip.getAnimationSequence("a");
		FlashMovieClip.LabelRange b = clip.getAnimationSequence("b");
		FlashMovieClip.LabelRange c = clip.getAnimationSequence("c");
		// Each range runs from its label to the frame before the next non-sound label, and c runs
		// to the last frame, 9.
		Assert.Equal(new[] { 0, 4, 5, 7, 8, 9 }, new[] { a.startframe, a.endFrame, b.startframe, b.endFrame, c.startframe, c.endFrame });

		clip.play("b", true);
		Frames(6);
		Assert.True(clip.isPlaying);
		// With looping on, b (frames 5 to 7) is still playing after six steps and is back at frame
		// 5.
		Assert.Equal(5, (int)clip.curFrame);

		clip.play("b");
		clip.playQueued("c");
		Frames(6);
		Assert.True(clip.isPlaying);
		Assert.Equal("c", clip.currentLabel);
		Frames(4);
		Assert.False(clip.isPlaying);
		// The queued label c starts once b ends and then stops at its own end, frame 9.
		Assert.Equal(9, (int)clip.curFrame);

		clip.play("nolabel");
		Assert.False(clip.isPlaying);
	}

	[Fact]
	public void GotoAndStopOfALabelAndPastTheEnd(){
		FlashMovieClip clip = SceneKit.Clip(Anim(), "main", "m", Vector3.zero);
		clip.play("a");
		clip.gotoAndStop("b");
		Frames(2);
		Assert.False(clip.isPlaying);
		Assert.Equal(5, (int)clip.curFrame);

		// numFrames is 10, one past the last frame, and the clip ends up on frame 9.
		clip.gotoAndStop(clip.numFrames);
		Frames(1);
		Assert.Equal(9, (int)clip.curFrame);
		// Four vertices make one quad: only bg is left, because dot is shown on frames 0 to 4
		// only.
		Assert.Equal(4, clip.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
	}

	[Fact]
	public void SoundLabelPlaysItsSound(){
		FlashAnimationManager fam = Anim();
		fam.gameObject.AddComponent<FlashSoundEventHandler>();
		FlashMovieClip clip = SceneKit.Clip(fam, "main", "m", Vector3.zero);
		clip.play("a");
		Frames(3);
		Assert.Null(fam.GetComponent<AudioSource>());
		Frames(1);
		AudioSource src = fam.GetComponent<AudioSource>();
		Assert.Equal("landburger", src.clip.name);
		Assert.True(src.isPlaying);
	}

	[Fact]
	public void MeshAndBoundsOfAClipWithANestedClip(){
		FlashMovieClip clip = SceneKit.Clip(Anim(), "main", "m", new Vector3(300, 200, 0), true);
		clip.tint = new Color32(255, 0, 0, 255);
		clip.alpha = 0.5f;
		Frames(1);
		Mesh mesh = clip.GetComponent<MeshFilter>().sharedMesh;
		// Eight vertices make two quads, one for bg and one for the nested dot.
		Assert.Equal(8, mesh.vertices.Length);
		// Frame 5 below shows bg alone is 100 by 100. If bg covers -50 to 50 on each axis and the
		// half-size dot at (100, 50) covers 75 to 125 and 25 to 75, the union is 175 by 125 with
		// centre (37.5, 12.5), as the collider check expects.
		Assert.Equal(new Vector3(175, 125, 0), clip.getBounds().size);
		Assert.Equal(new Vector3(37.5f, 12.5f, 0), clip.GetComponent<BoxCollider>().center);
		Color32 col = mesh.colors32[0];
		// Alpha 0.5 of 255 is stored as 127, alongside red 255 and green 0 from the tint.
		Assert.Equal(new[] { 255, 0, 127 }, new int[] { col.r, col.g, col.a });

		clip.generateCompleteSubhiearcy();
		// posy -50 in the XML becomes local y +50, so the y axis is flipped.
		Assert.Equal(new Vector3(100, 50, 0), clip.transform.FindChild("mc_dot").localPosition);
		Assert.Equal("spr_bg", clip.spriteChildren[0].name);

		clip.gotoAndStop(5);
		Frames(1);
		Assert.Equal(new Vector3(100, 100, 0), clip.getBounds().size);

		// A clip included in its parent's mesh keeps its own size there, whatever the parent's scale.
		FlashMovieClip dot = SceneKit.Child(clip.mother.createMovieClip("dot"), clip.transform, new Vector3(100, 50, 0));
		dot.meshGeneration = FlashDisplayObject.eMeshGenerationType.includeInParent;
		clip.transform.localScale = new Vector3(1, 2, 1);
		Frames(1);
		Assert.Equal(new Vector3(175, 125, 0), clip.getBounds().size);
	}
}
