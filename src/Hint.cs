using UnityEngine;

/// <summary>
/// After idleSeconds without input, plays the pointer clip at the active Hintable, and again after
/// each further idle period, until stopped.
/// </summary>
public class Hint : MonoBehaviour {

	public FlashMovieClip pointer;
	public float idleSeconds = 4f;

	private bool running;
	private float idleTime;

	public void Begin(){
		running = true;
		Reset();
	}

	public void Stop(){
		running = false;
		Reset();
	}

	public void Reset(){
		idleTime = 0;
		pointer.gameObject.SetActive(false);
	}

	void Update(){
		if(!running)
			return;
		idleTime += Time.deltaTime;
		if(Utils.GetNumInputPoints() > 0)
			idleTime = 0;
		if(idleTime < idleSeconds)
			return;
		idleTime = 0;
		foreach(Hintable h in FindObjectsOfType<Hintable>()){
			if(h.IsActive){
				Vector3 pos = h.transform.position;
				pos.z = pointer.transform.position.z;
				pointer.transform.position = pos;
				pointer.gameObject.SetActive(true);
				pointer.play("hint");
				break;
			}
		}
	}
}
