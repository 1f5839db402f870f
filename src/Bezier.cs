using UnityEngine;

/// <summary>
/// A cubic curve from a start point to an end point; each handle is an offset from its own end.
/// </summary>
public class Bezier {

	Vector3 p0;
	Vector3 p1;
	Vector3 p2;
	Vector3 p3;

	public Bezier(Vector3 start, Vector3 startHandle, Vector3 endHandle, Vector3 end){
		p0 = start;
		p1 = start + startHandle;
		p2 = end + endHandle;
		p3 = end;
	}

	public Vector3 GetPointAtTime(float t){
		float u = 1 - t;
		return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
	}
}
