using UnityEngine;

/// <summary>
/// What the player's scene builders share: the scene's animation manager and its clips, made from
/// the placeholder animation in Resources.
/// </summary>
public static class SceneKit {

	// A FlashAnimationManager reading the placeholder animation and atlas; its Awake and OnEnable
	// run once both are set.
	public static FlashAnimationManager Manager(string name){
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		FlashAnimationManager fam = go.AddComponent<FlashAnimationManager>();
		fam.animationxml = (TextAsset)Resources.Load("placeholder_anim");
		fam.atlasData = (TextAsset)Resources.Load("placeholder_atlas");
		go.SetActive(true);
		return fam;
	}

	// A clip of the given sequence, renamed and placed; a tappable one gets a BoxCollider.
	public static FlashMovieClip Clip(FlashAnimationManager mother, string sequence, string name, Vector3 localPosition, bool tappable = false){
		FlashMovieClip fmc = mother.createMovieClip(sequence);
		fmc.name = name;
		fmc.transform.localPosition = localPosition;
		if(tappable)
			fmc.createBoxCollider();
		return fmc;
	}

	// Puts c under parent at the given local position.
	public static T Child<T>(T c, Transform parent, Vector3 localPosition) where T : Component {
		c.transform.parent = parent;
		c.transform.localPosition = localPosition;
		return c;
	}
}
