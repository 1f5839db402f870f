// Stand-in for UnityEngine: Input (fed by Engine.Press/Move/Release/Key), Touch, Time and Screen; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27 }

	public struct Touch {
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input {
		internal static List<Touch> current = new List<Touch>();
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static Vector3 mouse;

		public static int touchCount { get { return current.Count; } }
		public static Touch[] touches { get { return current.ToArray(); } }
		public static Touch GetTouch(int index){ return current[index]; }

		public static Vector3 mousePosition { get { return mouse; } }

		static TouchPhase? MousePhase(){
			foreach(Touch t in current)
				if(t.fingerId == 0) return t.phase;
			return null;
		}
		public static bool GetMouseButtonDown(int button){ return button == 0 && MousePhase() == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button){ return button == 0 && MousePhase() == TouchPhase.Ended; }
		public static bool GetMouseButton(int button){ TouchPhase? p = MousePhase(); return button == 0 && p != null && p != TouchPhase.Ended; }

		/// <summary>
		/// Only "Fire1" answers here, as a left mouse press; Unity reads buttons from the input
		/// settings.
		/// </summary>
		public static bool GetButtonDown(string buttonName){
			return buttonName == "Fire1" && GetMouseButtonDown(0);
		}
		public static bool GetKeyDown(KeyCode key){ return keysDown.Contains(key); }
	}

	public static class Time {
		internal static double now;
		public static float time { get { return (float)now; } }
		public static float deltaTime { get { return Engine.FrameTime; } }
		internal static int frameCount;
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 1024 by 768 here; Unity reports the real screen or window size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}
}
