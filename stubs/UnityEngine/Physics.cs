// Stand-in for UnityEngine: Camera (projection math only), colliders and raycasts against box colliders; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class Camera : Behaviour {
		internal static List<Camera> enabledOrder = new List<Camera>();

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The most recently enabled active camera tagged MainCamera.
		public static Camera mainCamera {
			get {
				for(int i = enabledOrder.Count - 1; i >= 0; i--){
					Camera c = enabledOrder[i];
					if(c && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		internal override void OnEnabledInternal(){
			enabledOrder.Remove(this);
			enabledOrder.Add(this);
		}

		// Half extents of the view at the given distance in front of the camera.
		Vector2 HalfView(float depth){
			float h = orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			return new Vector2(h * aspect, h);
		}

		public Ray ScreenPointToRay(Vector3 position){
			Transform t = transform;
			Vector2 half = HalfView(nearClipPlane);
			float nx = position.x / pixelWidth * 2f - 1f, ny = position.y / pixelHeight * 2f - 1f;
			Vector3 near = t.position + t.forward * nearClipPlane + t.right * (nx * half.x) + t.up * (ny * half.y);
			return new Ray(near, orthographic ? t.forward : near - t.position);
		}

		public Vector3 WorldToScreenPoint(Vector3 position){
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			Vector2 half = HalfView(local.z);
			return new Vector3((local.x / half.x + 1f) * 0.5f * pixelWidth, (local.y / half.y + 1f) * 0.5f * pixelHeight, local.z);
		}

		internal override void CopyFrom(Component source){
			Camera c = (Camera)source;
			orthographic = c.orthographic;
			orthographicSize = c.orthographicSize;
			fieldOfView = c.fieldOfView;
			nearClipPlane = c.nearClipPlane;
		}
	}

	public class Collider : Component {
		/// <summary>
		/// This base always misses, so only BoxCollider can be hit here, unlike Unity, where
		/// sphere, capsule and mesh colliders also take raycasts.
		/// </summary>
		internal virtual bool Intersect(Ray ray, out float distance){ distance = 0; return false; }
	}

	public sealed class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// Slab test in the box's local space; a ray starting inside the box does not hit it.
		internal override bool Intersect(Ray ray, out float distance){
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for(int i = 0; i < 3; i++){
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float l = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, h = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
				if(Math.Abs(di) < 1e-12f){
					if(oi < l || oi > h){ distance = 0; return false; }
					continue;
				}
				float t1 = (l - oi) / di, t2 = (h - oi) / di;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			distance = tmin;
			return tmin <= tmax && tmin >= 0;
		}

		internal override void CopyFrom(Component source){
			BoxCollider b = (BoxCollider)source;
			center = b.center;
			size = b.size;
		}
	}

	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo){
			RaycastHit[] hits = RaycastAll(ray);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		// Every hit, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray){
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach(GameObject go in Engine.objects){
				if(go.destroyed || !go.activeInHierarchy) continue;
				foreach(Component c in go.components){
					Collider col = c as Collider;
					float dist;
					if(col != null && !col.destroyed && col.Intersect(ray, out dist))
						hits.Add(new RaycastHit{ collider = col, distance = dist, point = ray.GetPoint(dist) });
				}
			}
			// Unity gives no defined order for RaycastAll results; this stub sorts them by
			// distance, and Raycast above takes the first entry as the nearest hit.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
