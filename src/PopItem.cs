/*
 * Flies this object to destinationPosition in two curved legs through a randomly chosen direction
 * arrow. At the end it announces a "land" sound for its family.
 */
using UnityEngine;
using System.Collections;

public class PopItem : MonoBehaviour
{
	public FlashSprite[] refDirectionArrows;

	public string family;
	public bool used;
	public Vector3 destinationPosition;
	public Vector3 destinationRotation;
	public string playLabel = "";
	public FlashMovieClip playOnClick;

	public FlashMovieClip onPopPlayMovieClip;

	void Start()
	{
		
		
	}
	
	void Update () {
	
	}

	public void PopItemToDestination()
	{
		StartCoroutine("PopSequence");
	}

	/// <summary>
	/// Each leg advances time by deltaTime × 3 up to 1, so it takes about a third of a second.
	/// </summary>
	IEnumerator PopSequence()
	{
		float spd = 3;

		if (onPopPlayMovieClip != null)
		{
			onPopPlayMovieClip.play(string.Empty, false, false);
		}

		FlashSprite fsprit = GetComponent<FlashSprite>();
        int rand = UnityEngine.Random.Range(0, refDirectionArrows.Length);
		// The first leg ends at the chosen arrow's position and the second leg starts there.
		Vector3 intermediatePos = refDirectionArrows[rand].transform.position;
		Bezier bez = new Bezier(transform.position, new Vector3(0, 100, 0), refDirectionArrows[rand].transform.TransformDirection(new Vector3(100, 0, 0)), intermediatePos);                        

		if (playOnClick != null)
			playOnClick.play(playLabel, false, false);
		

		float tim = 0;
		for (; tim < 0.3f;)
		{
			yield return null;
			transform.position = bez.GetPointAtTime(tim);
			tim += Time.deltaTime * spd;
		}
		// The sprite draws on top from 30% of the first leg until 60% of the second leg, when its
		// depth is restored.
		fsprit.putOnTop();
		for (; tim < 1;)
		{
			
			yield return null;
			transform.position = bez.GetPointAtTime(tim);
			tim += Time.deltaTime * spd;
		}

		bez = new Bezier(intermediatePos, refDirectionArrows[rand].transform.TransformDirection(new Vector3(-100, 0, 0)), refDirectionArrows[rand].transform.TransformDirection(Vector3.zero), destinationPosition);


		// The rotation to destinationRotation runs alongside the second leg, starting 0.1 s into
		// it.
		Hashtable rotateArgs = iTween.Hash("rotation",destinationRotation, "time",0.3f, "delay", 0.1f);
		iTween.RotateTo(this.gameObject, rotateArgs);


		tim = 0;
		for (; tim < 0.6f;)
		{
			
			yield return null;
			transform.position = bez.GetPointAtTime(tim);
			tim += Time.deltaTime * spd;
		}
		fsprit.restoreOriginalDepth();

		
		for (; tim < 1; )
		{
			yield return null;
			
			transform.position = bez.GetPointAtTime(tim);
			tim += Time.deltaTime * spd;
		}
		// Snaps to the curve's end point, because the loop can stop short of time 1.
		transform.position = bez.GetPointAtTime(1);

        FlashSoundEventHandler.curHandler.SoundEventReceived("land"+family, this.GetComponent<FlashMovieClip>());
    }
}
