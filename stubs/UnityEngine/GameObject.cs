// Stand-in for UnityEngine: GameObject and Transform (hierarchy, activation, TRS math); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool dontDestroy;
		Transform trans;

		public GameObject(string name){
			this.name = name;
			tag = "Untagged";
			trans = new Transform();
			trans.go = this;
			trans.awoken = true;
			components.Add(trans);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return trans; } }
		public string tag { get; set; }

		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy {
			get {
				for(Transform t = trans; t != null; t = t.parent)
					if(!t.go.activeFlag) return false;
				return true;
			}
		}

		public void SetActive(bool value){
			if(activeFlag == value) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			Engine.ActivationChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }

		public T GetComponent<T>() where T : Component {
			foreach(Component c in components)
				if(c is T && !c.destroyed) return (T)c;
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component {
			T[] all = GetComponentsInChildren<T>();
			foreach(T c in all)
				if(c.gameObject.activeInHierarchy) return c;
			return null;
		}
		public T[] GetComponentsInChildren<T>(){ return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive){
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> found){
			foreach(Component c in go.components)
				if(c is T && !c.destroyed) found.Add((T)(object)c);
			foreach(Transform ch in go.trans.children)
				if(includeInactive || ch.go.activeFlag) Collect(ch.go, includeInactive, found);
		}

		/// <summary>
		/// Matches only an exact name. Unity also takes a slash-separated path such as
		/// "Parent/Child" and finds the object by its place in the hierarchy.
		/// </summary>
		public static GameObject Find(string name){
			foreach(GameObject go in Engine.objects)
				if(!go.destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public void SendMessage(string methodName, SendMessageOptions options){
			bool received = false;
			foreach(Component c in components.ToArray()){
				if(!(c is MonoBehaviour) || c.destroyed || !activeInHierarchy) continue;
				System.Reflection.MethodInfo m = Engine.FindMethod(c.GetType(), methodName, 0);
				if(m == null) continue;
				received = true;
				Engine.Invoke((MonoBehaviour)c, m);
			}
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();
		Transform parentT;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal Transform(){}

		public Transform parent {
			get { return parentT; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p, bool worldPositionStays){
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			if(parentT != null) parentT.children.Remove(this);
			parentT = p;
			if(p != null) p.children.Add(this);
			if(worldPositionStays){
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.ActivationChanged(go, was);
		}
		static float Div(float a, float b){ return b == 0 ? a : a / b; }

		public Transform root { get { Transform t = this; while(t.parentT != null) t = t.parentT; return t; } }
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
		/// throws a UnityException for a child index out of bounds.
		/// </summary>
		public Transform GetChild(int index){ return children[index]; }

		public Transform FindChild(string name){
			foreach(Transform ch in children)
				if(ch.name == name) return ch;
			return null;
		}

		public Vector3 position {
			get { return parentT != null ? parentT.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parentT != null ? parentT.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation {
			get { return parentT != null ? parentT.rotation * localRotation : localRotation; }
			set { localRotation = parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value; }
		}
		public Vector3 lossyScale { get { return parentT != null ? Vector3.Scale(parentT.lossyScale, localScale) : localScale; } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p){
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentT != null ? parentT.TransformPoint(v) : v;
		}
		public Vector3 InverseTransformPoint(Vector3 p){
			if(parentT != null) p = parentT.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		}
		public Vector3 TransformDirection(Vector3 d){ return rotation * d; }

		internal override void CopyFrom(Component source){
			Transform s = (Transform)source;
			localPosition = s.localPosition;
			localRotation = s.localRotation;
			localScale = s.localScale;
		}
	}
}
