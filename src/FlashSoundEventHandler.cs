using UnityEngine;

/// <summary>
/// Plays the sound named by a clip's sound event, loaded from Resources, on this object's
/// AudioSource.
/// </summary>
public class FlashSoundEventHandler : MonoBehaviour {

	public static FlashSoundEventHandler curHandler;

	void OnEnable()
	{
		curHandler = this;
	}

	public void SoundEventReceived(string ev, FlashMovieClip fmc = null)
	{
		AudioClip clip = Resources.Load(ev) as AudioClip;
		if (clip == null)
			return;
		AudioSource src = GetComponent<AudioSource>();
		if (src == null)
			src = gameObject.AddComponent<AudioSource>();
		src.clip = clip;
		src.Play();
	}
}
