// Stand-in for UnityEngine: the host side (frame loop, messages, coroutines, scenes, input, Instantiate/Destroy); nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		public const float FrameTime = 1f / 60f;

		public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<string> pendingAdditive = new List<string>();
		internal static string pendingLoad;
		internal static int pendingLoadFrame;
		static bool stepping;

		// The frame that things done now belong to; between steps it is the last frame run.
		internal static int CurrentFrame { get { return stepping ? Time.frameCount : Time.frameCount - 1; } }

		class Finger { public Vector2 pos, last; public bool down, up; }
		static Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();
		static List<KeyCode> pendingKeys = new List<KeyCode>();
		static GameObject mouseTarget;

		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		// ---- host API

		public static void Clear(){
			foreach(GameObject go in objects){
				go.destroyed = true;
				foreach(Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			scripts.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			pendingAdditive.Clear();
			pendingLoad = null;
			stepping = false;
			Scenes.Clear();
			fingers.Clear();
			pendingKeys.Clear();
			mouseTarget = null;
			Input.current.Clear();
			Input.keysDown.Clear();
			Input.mouse = Vector3.zero;
			Camera.enabledOrder.Clear();
			Resources.cache.Clear();
			PlayerPrefs.Reset();
			Time.now = 0;
			Time.frameCount = 0;
			Application.loadedLevelName = "";
			Handheld.lastMovie = null;
		}

		public static void Press(int finger, Vector2 screenPoint){
			fingers[finger] = new Finger{ pos = screenPoint, last = screenPoint, down = true };
		}
		public static void Move(int finger, Vector2 screenPoint){
			Finger f;
			if(fingers.TryGetValue(finger, out f)) f.pos = screenPoint;
		}
		public static void Release(int finger){
			Finger f;
			if(fingers.TryGetValue(finger, out f)) f.up = true;
		}
		public static void Key(KeyCode key){ pendingKeys.Add(key); }

		public static Vector2 ScreenPointOf(GameObject go){
			BoxCollider box = go.GetComponent<BoxCollider>();
			Vector3 world = box != null ? go.transform.TransformPoint(box.center) : go.transform.position;
			return Camera.mainCamera.WorldToScreenPoint(world);
		}

		public static void Run(float seconds){
			int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
			for(int i = 0; i < frames; i++) Step();
		}

		// While a download is in flight a frame lasts its 1/60 s of real time, as on a device.
		public static void Step(){
			long start = System.Diagnostics.Stopwatch.GetTimestamp();
			stepping = true;
			LoadScenes();
			UpdateInput();
			MouseEvents();
			foreach(MonoBehaviour mb in scripts.ToArray())
				if(!mb.started && mb.awoken && Runs(mb)){
					mb.started = true;
					Message(mb, "Start");
				}
			foreach(MonoBehaviour mb in scripts.ToArray())
				if(mb.started && Runs(mb)) Message(mb, "Update");
			ResumeCoroutines();
			foreach(MonoBehaviour mb in scripts.ToArray())
				if(mb.started && Runs(mb)) Message(mb, "LateUpdate");
			ProcessDestroys();
			stepping = false;
			Time.frameCount++;
			// Game time advances a fixed 1/60 s a frame, whatever real time passed, unlike Unity,
			// where frame time follows the real clock.
			Time.now = Time.frameCount * (double)FrameTime;
			if(WWW.inFlight > 0){
				TimeSpan left = TimeSpan.FromSeconds(FrameTime) - System.Diagnostics.Stopwatch.GetElapsedTime(start);
				if(left > TimeSpan.Zero) System.Threading.Thread.Sleep(left);
			}
		}

		static bool Runs(MonoBehaviour mb){ return !mb.destroyed && mb.enabledSelf && mb.gameObject.activeInHierarchy; }

		// ---- scenes

		internal static bool HasScene(string name){
			if(name != null && Scenes.ContainsKey(name)) return true;
			Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		static void LoadScenes(){
			foreach(string name in pendingAdditive.ToArray()){
				pendingAdditive.Remove(name);
				Build(name);
			}
			if(pendingLoad != null && pendingLoadFrame < Time.frameCount){
				foreach(GameObject go in objects.ToArray())
					if(go.transform.parent == null && !go.dontDestroy) Object.Destroy(go);
				ProcessDestroys();
				string name = pendingLoad;
				pendingLoad = null;
				Build(name);
				Application.loadedLevelName = name;
			}
		}

		static void Build(string name){
			try { Scenes[name](); }
			catch(Exception e){ Debug.LogException(e); }
		}

		// ---- input

		static void UpdateInput(){
			Input.current.Clear();
			Input.keysDown.Clear();
			foreach(KeyCode k in pendingKeys) Input.keysDown.Add(k);
			pendingKeys.Clear();
			List<int> ids = new List<int>(fingers.Keys);
			ids.Sort();
			foreach(int id in ids){
				Finger f = fingers[id];
				TouchPhase phase;
				if(f.down){ phase = TouchPhase.Began; f.down = false; }
				else if(f.up){ phase = TouchPhase.Ended; fingers.Remove(id); }
				else phase = f.pos == f.last ? TouchPhase.Stationary : TouchPhase.Moved;
				Input.current.Add(new Touch{ fingerId = id, position = f.pos, phase = phase });
				f.last = f.pos;
				if(id == 0) Input.mouse = f.pos;
			}
		}

		/// <summary>
		/// Only OnMouseDown and OnMouseUp are sent, both to the object under the press. Unity also
		/// sends OnMouseDrag, OnMouseUpAsButton and the enter, over and exit messages.
		/// </summary>
		static void MouseEvents(){
			if(Input.GetMouseButtonDown(0)){
				mouseTarget = null;
				Camera cam = Camera.mainCamera;
				RaycastHit hit;
				if(cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)){
					mouseTarget = hit.collider.gameObject;
					SendMouse("OnMouseDown");
				}
			}
			else if(Input.GetMouseButtonUp(0) && mouseTarget){
				SendMouse("OnMouseUp");
				mouseTarget = null;
			}
		}
		static void SendMouse(string message){
			foreach(Component c in mouseTarget.components.ToArray())
				if(c is MonoBehaviour && !c.destroyed) Message((MonoBehaviour)c, message);
		}

		// ---- messages

		// The most-derived declaration of a method with that name and parameter count, private included.
		internal static MethodInfo FindMethod(Type type, string name, int parameters){
			var key = (type, name, parameters);
			MethodInfo found;
			if(methods.TryGetValue(key, out found)) return found;
			for(Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if(m.Name == name && m.GetParameters().Length == parameters){ found = m; break; }
			methods[key] = found;
			return found;
		}

		internal static void Message(MonoBehaviour mb, string name){
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if(m != null) Invoke(mb, m);
		}

		// Runs one callback; an exception is logged and ends only that callback.
		internal static void Invoke(MonoBehaviour mb, MethodInfo m){
			// A message method declared as IEnumerator, such as Start, only returns its iterator
			// here and none of its body runs. Unity runs such a method as a coroutine.
			try { m.Invoke(mb, null); }
			catch(TargetInvocationException e){ Debug.LogException(e.InnerException); }
		}

		// ---- activation

		internal static Component AddComponent(GameObject go, Type type){
			Component c = Create(go, type);
			if(go.activeInHierarchy) Wake(c);
			return c;
		}

		static Component Create(GameObject go, Type type){
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			if(c is MonoBehaviour) scripts.Add((MonoBehaviour)c);
			return c;
		}

		static void Wake(Component c){
			if(c.destroyed || !c.go.activeInHierarchy) return;
			if(!c.awoken){
				c.awoken = true;
				if(c is MonoBehaviour) Message((MonoBehaviour)c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if(b != null && b.enabledSelf && !b.enableCalled && b.go.activeInHierarchy) EnableBehaviour(b);
		}

		internal static void EnableBehaviour(Behaviour b){
			b.enableCalled = true;
			b.OnEnabledInternal();
			if(b is MonoBehaviour) Message((MonoBehaviour)b, "OnEnable");
		}

		internal static void DisableBehaviour(Behaviour b){
			if(!b.enableCalled) return;
			b.enableCalled = false;
			if(b is MonoBehaviour) Message((MonoBehaviour)b, "OnDisable");
		}

		// Called after a GameObject's own flag or parent changed; was = activeInHierarchy before.
		internal static void ActivationChanged(GameObject go, bool was){
			bool now = go.activeInHierarchy;
			if(!was && now) Activate(go);
			else if(was && !now) Deactivate(go);
		}

		static void Activate(GameObject go){
			if(!go.activeInHierarchy) return;
			foreach(Component c in go.components.ToArray()) Wake(c);
			foreach(Transform ch in go.transform.children.ToArray()) Activate(ch.gameObject);
		}

		static void Deactivate(GameObject go){
			foreach(Component c in go.components.ToArray()){
				if(c is Behaviour) DisableBehaviour((Behaviour)c);
				StopCoroutinesOf(c);
			}
			foreach(Transform ch in go.transform.children.ToArray())
				if(ch.gameObject.activeSelf) Deactivate(ch.gameObject);
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name){
			if(!owner.gameObject.activeInHierarchy){
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine{ owner = owner, routine = routine, methodName = name, frame = CurrentFrame };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co){
			try {
				if(!co.routine.MoveNext()) co.done = true;
			}
			catch(Exception e){
				Debug.LogException(e);
				co.done = true;
			}
			if(co.done){ coroutines.Remove(co); return; }
			co.waitFor = co.routine.Current;
			WaitForSeconds w = co.waitFor as WaitForSeconds;
			if(w != null) co.resumeAt = Time.now + w.seconds;
		}

		static bool Ready(Coroutine co){
			// Only WaitForSeconds delays a coroutine here. Any other yielded value, such as a WWW
			// or another coroutine, resumes it on the next frame, whereas Unity waits for that
			// download or coroutine to finish.
			return !(co.waitFor is WaitForSeconds) || Time.now >= co.resumeAt - 1e-6;
		}

		static void ResumeCoroutines(){
			foreach(Coroutine co in coroutines.ToArray()){
				if(co.done || co.frame == Time.frameCount || !Ready(co)) continue;
				co.frame = Time.frameCount;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutinesOf(Component c){
			foreach(Coroutine co in coroutines)
				if(co.owner == (object)c) co.done = true;
		}

		// ---- destroy

		static void ProcessDestroys(){
			while(destroyQueue.Count > 0){
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				// A queued Transform is skipped without a message, while Unity logs an error when
				// asked to destroy a Transform.
				if(o.destroyed || o is Transform) continue;
				if(o is GameObject) DestroyObject((GameObject)o);
				else if(o is Component) DestroyComponent((Component)o);
				else o.destroyed = true;
			}
		}

		static void DestroyObject(GameObject go){
			if(go.destroyed) return;
			foreach(Transform ch in go.transform.children.ToArray()) DestroyObject(ch.gameObject);
			foreach(Component c in go.components.ToArray())
				if(!(c is Transform)) DestroyComponent(c);
			go.destroyed = true;
			go.transform.destroyed = true;
			if(go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			objects.Remove(go);
		}

		static void DestroyComponent(Component c){
			if(c.destroyed) return;
			if(c is Behaviour && c.go.activeInHierarchy) DisableBehaviour((Behaviour)c);
			StopCoroutinesOf(c);
			if(c is MonoBehaviour && c.awoken) Message((MonoBehaviour)c, "OnDestroy");
			c.destroyed = true;
			c.go.components.Remove(c);
			if(c is MonoBehaviour) scripts.Remove((MonoBehaviour)c);
			Camera cam = c as Camera;
			if(cam != null) Camera.enabledOrder.Remove(cam);
		}

		// ---- Instantiate

		internal static Object Instantiate(Object original){
			if(original is Material) return new Material((Material)original){ name = original.name + "(Clone)" };
			// Any original other than a Material or GameObject fails this cast. Unity accepts a
			// Component, clones its GameObject and returns the matching component.
			GameObject srcRoot = (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new IdentityComparer());
			GameObject root = CloneTree(srcRoot, map);
			root.name = srcRoot.name + "(Clone)";
			foreach(KeyValuePair<Object, Object> kv in map)
				if(kv.Key is MonoBehaviour) Serializer.CopyFields(kv.Key, kv.Value, kv.Key.GetType(), map);
			root.activeFlag = srcRoot.activeFlag;
			if(root.activeFlag) Activate(root);
			return root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map){
			GameObject go = new GameObject(src.name);
			go.activeFlag = false;
			go.tag = src.tag;
			map[src] = go;
			foreach(Component c in src.components){
				if(c.destroyed) continue;
				Component copy = c is Transform ? go.transform : Create(go, c.GetType());
				copy.CopyFrom(c);
				if(c is Behaviour) ((Behaviour)copy).enabledSelf = ((Behaviour)c).enabledSelf;
				map[c] = copy;
			}
			foreach(Transform ch in src.transform.children){
				GameObject child = CloneTree(ch.gameObject, map);
				child.activeFlag = ch.gameObject.activeFlag;
				child.transform.SetParent(go.transform, false);
			}
			return go;
		}

		sealed class IdentityComparer : IEqualityComparer<Object> {
			public bool Equals(Object a, Object b){ return ReferenceEquals(a, b); }
			public int GetHashCode(Object o){ return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
