using UnityEngine;
using System;

namespace CapeVideoDLC
{
	public delegate void TouchableEventHandler(Touchable t);

	/// <summary>
	/// Raises touch events for presses on this object's collider. The engine's mouse messages drive
	/// it, since a subclass may declare its own Update.
	/// </summary>
	public class Touchable : MonoBehaviour {

		public event TouchableEventHandler OnTouchDown;
		public event Action<Touchable, bool> OnTouchUp;

		Vector3 downMousePos;

		protected virtual void Start ()
		{
		}

		void OnMouseDown ()
		{
			downMousePos = Input.mousePosition;
			if(OnTouchDown!=null)
			{
				OnTouchDown(this);
			}
		}

		void OnMouseUp ()
		{
			if(OnTouchUp!=null)
			{
				OnTouchUp(this, Input.mousePosition != downMousePos);
			}
		}
	}
}
