using UnityEngine;

/// <summary>
/// The main camera's set positions: GoToPosition eases the camera to one of them over the given time.
/// </summary>
public class CameraAngles : MonoBehaviour {

	public Vector3[] positions;

	private int target = -1;
	private Vector3 from;
	private float duration;
	private float elapsed;

	public void GoToPosition(int index, float time){
		target = index;
		from = transform.position;
		duration = time;
		elapsed = 0;
	}

	void Update(){
		if(target < 0)
			return;
		elapsed += Time.deltaTime;
		float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
		transform.position = Vector3.Lerp(from, positions[target], Mathf.SmoothStep(0, 1, t));
		if(t >= 1)
			target = -1;
	}
}
