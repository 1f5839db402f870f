// Stand-in for UnityEngine: the object model (Object, Component, Behaviour, MonoBehaviour), coroutine yields and attributes; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public class Object {
		internal bool destroyed;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o){ return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b){
			bool an = !a, bn = !b;
			if(an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b){ return !(a == b); }

		public override bool Equals(object o){
			if(o != null && !(o is Object)) return false;
			return this == (Object)o;
		}
		public override int GetHashCode(){ return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public override string ToString(){ return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original){ return Engine.Instantiate(original); }

		public static void Destroy(Object obj){ if(obj) Engine.destroyQueue.Add(obj); }

		/// <summary>
		/// Marks the root of the object's hierarchy even when the object is a child. Unity applies
		/// this only to root objects and logs a warning for a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object target){
			GameObject go = target as GameObject;
			if(target is Component) go = ((Component)target).gameObject;
			if(go) go.transform.root.gameObject.dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type){
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type){
			List<Object> found = new List<Object>();
			foreach(GameObject go in Engine.objects)
				if(go.activeInHierarchy)
					foreach(Component c in go.components)
						if(type.IsInstanceOfType(c)) found.Add(c);
			return found.ToArray();
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
	}

	public class Component : Object {
		internal GameObject go;
		internal bool awoken;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return go.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, SendMessageOptions options){ go.SendMessage(methodName, options); }

		internal virtual void CopyFrom(Component source){}
	}

	public class Behaviour : Component {
		internal bool enabledSelf = true;
		internal bool enableCalled;

		public bool enabled {
			get { return enabledSelf; }
			set {
				if(enabledSelf == value) return;
				enabledSelf = value;
				if(go && go.activeInHierarchy){
					if(value) Engine.EnableBehaviour(this);
					else Engine.DisableBehaviour(this);
				}
			}
		}

		internal virtual void OnEnabledInternal(){}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public static void print(object message){ Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine){ return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName){
			System.Reflection.MethodInfo m = Engine.FindMethod(GetType(), methodName, 0);
			if(m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)){
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}
		public void StopCoroutine(string methodName){
			foreach(Coroutine c in Engine.coroutines)
				if(c.owner == this && c.methodName == methodName) c.done = true;
		}
		public void StopAllCoroutines(){ Engine.StopCoroutinesOf(this); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class YieldInstruction {}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds){ this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal int frame;
		internal object waitFor;
		internal double resumeAt;
	}

	public class AsyncOperation : YieldInstruction {}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {}
}
