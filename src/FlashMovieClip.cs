using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clip playing one sequence of its mother manager: frames advance at framerate while playing;
/// a label's range runs from its frame to the frame before the next label that is not a sound
/// label, so sound labels can sit inside a range.
/// </summary>
public class FlashMovieClip : FlashDisplayObject {

	public class LabelRange {
		public int startframe;
		public int endFrame;
	}

	public FlashAnimationManager mother;
	public FlashMovieClip mcparent;
	public string movieclipname;
	public FlashAnimationManager.FlashAnimationSequence myseq;
	public int spritesAllocated;
	public float curFrame;
	public float framerate = 30;
	public bool includeChildMovieclips = true;
	public FlashSprite[] spriteChildren = new FlashSprite[0];
	public List<FlashDisplayObject> onTop = new List<FlashDisplayObject>();
	public Color32 tint = new Color32(255, 255, 255, 255);
	public float alpha = 1;
	public bool lockPosition = true;
	public bool lockRotation = true;
	public bool lockScale = true;

	bool playing;
	bool looping;
	LabelRange range = new LabelRange();
	float frameTime;
	List<KeyValuePair<string, bool>> queued = new List<KeyValuePair<string, bool>>();

	public bool isPlaying { get { return playing; } }

	public int numFrames { get { return hasSequence() ? myseq.frames.Length : 0; } }

	// The label whose range holds the current frame; empty before the first label.
	public string currentLabel {
		get {
			if (!hasSequence())
				return string.Empty;
			for (int i = (int)curFrame; i >= 0; i--)
			{
				string label = myseq.frames[i].label;
				if (label != string.Empty && !isSoundLabel(label))
					return label;
			}
			return string.Empty;
		}
	}

	// A clip without a mother takes the first manager above it.
	void OnEnable()
	{
		for (Transform t = transform.parent; !mother && t != null; t = t.parent)
			mother = t.GetComponent<FlashAnimationManager>();
		if (mother)
		{
			mother.registerMovieClip(this);
			hasSequence();
		}
	}

	void Update()
	{
		if (!hasSequence() || !playing)
			return;
		frameTime += Time.deltaTime * framerate;
		while (playing && frameTime >= 1)
		{
			frameTime -= 1;
			nextFrame();
		}
	}

	void nextFrame()
	{
		int f = (int)curFrame + 1;
		if (f > range.endFrame)
		{
			if (looping)
			{
				f = range.startframe;
			}
			else if (queued.Count > 0)
			{
				KeyValuePair<string, bool> next = queued[0];
				queued.RemoveAt(0);
				play(next.Key, next.Value, true);
				return;
			}
			else
			{
				playing = false;
				return;
			}
		}
		enterFrame(f);
	}

	void enterFrame(int f)
	{
		curFrame = f;
		string label = myseq.frames[f].label;
		if (isSoundLabel(label))
			mother.OnMovieClipSoundEvent(label.Split('_')[1], this);
	}

	bool hasSequence()
	{
		if (myseq == null && mother)
			setMySequence(mother.getSequence(movieclipname));
		return myseq != null;
	}

	public void setMySequence(FlashAnimationManager.FlashAnimationSequence seq)
	{
		myseq = seq;
	}

	static bool isSoundLabel(string label)
	{
		return label.StartsWith("sound_", System.StringComparison.Ordinal) || label.StartsWith("soundevent_", System.StringComparison.Ordinal);
	}

	public LabelRange getAnimationSequence(string label)
	{
		if (!hasSequence())
			return null;
		FlashAnimationManager.FlashAnimationFrame[] frames = myseq.frames;
		for (int i = 0; i < frames.Length; i++)
		{
			if (frames[i].label != label)
				continue;
			LabelRange r = new LabelRange();
			r.startframe = i;
			r.endFrame = frames.Length - 1;
			for (int j = i + 1; j < frames.Length; j++)
			{
				if (frames[j].label != string.Empty && !isSoundLabel(frames[j].label))
				{
					r.endFrame = j - 1;
					break;
				}
			}
			return r;
		}
		return null;
	}

	void startPlaying(int from, int to, int at, bool loop)
	{
		range.startframe = from;
		range.endFrame = to;
		looping = loop;
		frameTime = 0;
		playing = true;
		enterFrame(at);
	}

	// Plays from the current frame to the clip's end, once.
	public void play()
	{
		if (hasSequence())
			startPlaying(0, numFrames - 1, (int)curFrame, false);
	}

	public void play(int frame)
	{
		if (hasSequence())
			startPlaying(0, numFrames - 1, clampFrame(frame), false);
	}

	// An empty label plays the whole clip. A label that is not there logs a warning and leaves
	// the clip stopped. The queue is dropped unless keepQueue is set.
	public void play(string label, bool loop = false, bool keepQueue = false)
	{
		if (!keepQueue)
			queued.Clear();
		if (!hasSequence())
			return;
		LabelRange r = label == string.Empty ? new LabelRange { startframe = 0, endFrame = numFrames - 1 } : getAnimationSequence(label);
		if (r == null)
		{
			Debug.LogWarning("FlashMovieClip " + name + ": no label " + label);
			playing = false;
			return;
		}
		startPlaying(r.startframe, r.endFrame, r.startframe, loop);
	}

	public void playQueued(string label, bool loop = false)
	{
		if (playing)
			queued.Add(new KeyValuePair<string, bool>(label, loop));
		else
			play(label, loop);
	}

	public void stop()
	{
		playing = false;
		queued.Clear();
	}

	int clampFrame(int frame)
	{
		return Mathf.Max(0, Mathf.Min(frame, numFrames - 1));
	}

	// Frames outside the clip are clamped, so numFrames shows the last frame.
	public void gotoAndStop(int frame)
	{
		stop();
		curFrame = clampFrame(frame);
		showFrameChildren();
	}

	public void gotoAndStop(string label)
	{
		LabelRange r = getAnimationSequence(label);
		if (r == null)
			Debug.LogWarning("FlashMovieClip " + name + ": no label " + label);
		else
			gotoAndStop(r.startframe);
	}

	// The sprite children present in the current frame are active, placed as the timeline has them.
	void showFrameChildren()
	{
		if (!hasSequence() || spriteChildren.Length == 0)
			return;
		disableAllDisableableSprites();
		foreach (TPSpriteManager.TPSprite s in myseq.frames[(int)curFrame].sprites)
			spriteWasQueued(s, null, null);
	}

	public void disableAllDisableableSprites()
	{
		foreach (FlashSprite fs in spriteChildren)
		{
			if (fs)
				fs.gameObject.SetActive(false);
		}
	}

	public TPSpriteManager.TPSprite spriteWasQueued(TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans)
	{
		foreach (FlashSprite fs in spriteChildren)
		{
			if (fs && fs.instanceName == s.instanceName)
			{
				fs.gameObject.SetActive(true);
				placeAsTimeline(fs.transform, s);
			}
		}
		return s;
	}

	static void placeAsTimeline(Transform t, TPSpriteManager.TPSprite s)
	{
		t.localPosition = new Vector3(s.position.x, s.position.y, 0);
		t.localRotation = Quaternion.Euler(0, 0, -s.rotation);
		t.localScale = new Vector3(s.scale.x, s.scale.y, 1);
	}

	public bool isSpriteOnTop(TPSpriteManager.TPSprite s)
	{
		foreach (FlashDisplayObject fd in onTop)
		{
			if (fd.instanceName == s.instanceName)
				return true;
		}
		return false;
	}

	public void putOnTop()
	{
		mother.putMovieclipToTop(this);
	}

	// Inactive children are included: an inactive sub-clip hides its part of the timeline.
	public FlashMovieClip[] getChildren()
	{
		return GetComponentsInChildren<FlashMovieClip>(true);
	}

	public Bounds getBounds()
	{
		return GetComponent<MeshFilter>().sharedMesh.bounds;
	}

	public void createBoxCollider()
	{
		BoxCollider bc = GetComponent<BoxCollider>();
		if (bc == null)
			bc = gameObject.AddComponent<BoxCollider>();
		Bounds b = getBounds();
		bc.center = b.center;
		bc.size = b.size;
	}

	public override FlashAnimationManager GetMother()
	{
		return mother;
	}

	public override void SetMother(FlashAnimationManager newmother)
	{
		mother = newmother;
	}

	public override void MeshNeedsUpdate()
	{
		if (mother)
			mother.refreshSpecificMesh(this);
	}

	// Child objects for every sub-clip, sprite and reference point on the timeline, named as
	// createMovieClip and createSprite name them; sub-clips get their own hierarchy too.
	public void generateCompleteSubhiearcy()
	{
		if (!hasSequence())
			return;
		List<string> made = new List<string>();
		List<FlashSprite> sprs = new List<FlashSprite>(spriteChildren);
		foreach (FlashAnimationManager.FlashAnimationFrame fr in myseq.frames)
		{
			foreach (TPSpriteManager.TPSprite s in fr.sprites)
			{
				if (made.Contains(s.instanceName))
					continue;
				made.Add(s.instanceName);
				bool sub = s.spriteType == TPSpriteManager.TPSprite.eSpriteType.subsequence;
				GameObject go = new GameObject((sub ? "mc_" : "spr_") + s.instanceName);
				go.transform.parent = transform;
				placeAsTimeline(go.transform, s);
				if (sub)
				{
					FlashMovieClip fm = go.AddComponent<FlashMovieClip>();
					fm.instanceName = s.instanceName;
					fm.movieclipname = s.instanceName;
					fm.mcparent = this;
					fm.mother = mother;
					fm.generateCompleteSubhiearcy();
				}
				else
				{
					FlashSprite fs = go.AddComponent<FlashSprite>();
					fs.instanceName = s.instanceName;
					fs.spriteInfoName = s.infoName;
					fs.parentMC = this;
					fs.mother = mother;
					sprs.Add(fs);
				}
			}
		}
		spriteChildren = sprs.ToArray();
		showFrameChildren();
	}
}
