/*
 * Moves cam to the position of a named child, either at once or by linear interpolation in a
 * coroutine. Each call stops any move still running.
 */
using UnityEngine;
using System.Collections;

namespace CapeVideoDLC
{
	/// <summary>
	/// Moves the camera to the positions named by this object's children.
	/// </summary>
	public class CameraPositionManager : MonoBehaviour {

		public static CameraPositionManager instance;

		public Camera cam;

		void Awake ()
		{
			instance = this;
		}

		public void MoveCameraToPosition(string name, float time)
		{
			// A missing child name makes FindChild return null, and reading its position then
			// throws.
			Vector3 target = transform.FindChild(name).position;
			StopAllCoroutines();
			if(time <= 0)
			{
				cam.transform.position = target;
			}
			else
			{
				StartCoroutine(MoveCamera(target, time));
			}
		}

		IEnumerator MoveCamera(Vector3 target, float time)
		{
			Vector3 from = cam.transform.position;
			float t = 0;
			while(t < time)
			{
				yield return null;
				t += Time.deltaTime;
				// The last step can push t past time. Lerp clamps, so the camera ends exactly on
				// target.
				cam.transform.position = Vector3.Lerp(from, target, t/time);
			}
		}
	}
}
