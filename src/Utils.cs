using UnityEngine;

/// <summary>
/// Input points from the touches, or from the mouse where there are none.
/// </summary>
public static class Utils {

	/// <summary>
	/// One input point followed over later frames by its finger id (-1 for the mouse).
	/// </summary>
	public class UtilTouch {

		public Touch myTouch;
		private int fingerId;

		public UtilTouch(Touch touch, int finger){
			myTouch = touch;
			fingerId = finger;
		}

		public bool GetUp(){
			if(fingerId < 0)
				return !Input.GetMouseButton(0);
			foreach(Touch t in Input.touches){
				if(t.fingerId == fingerId){
					myTouch = t;
					return t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
				}
			}
			return true;
		}

		public Vector2 GetPoint(){
			if(fingerId < 0)
				return Input.mousePosition;
			GetUp();
			return myTouch.position;
		}
	}

	public static int GetNumInputPoints(){
		if(Input.touchCount > 0)
			return Input.touchCount;
		return Input.GetMouseButton(0) || Input.GetMouseButtonUp(0) ? 1 : 0;
	}

	public static Vector2 GetInputPoint(int i){
		if(Input.touchCount > 0)
			return Input.GetTouch(i).position;
		return Input.mousePosition;
	}

	public static bool GetInputPointDown(int i){
		if(Input.touchCount > 0)
			return Input.GetTouch(i).phase == TouchPhase.Began;
		return Input.GetMouseButtonDown(0);
	}

	public static UtilTouch GetTouch(int i){
		if(Input.touchCount > 0)
			return new UtilTouch(Input.GetTouch(i), Input.GetTouch(i).fingerId);
		return new UtilTouch(new Touch(), -1);
	}
}
