// Stand-in for iTween, the third-party tweening component driven by Hashtables: MoveTo, ScaleTo and
// RotateTo run linearly in game time, each tween its own component that removes itself when done.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {

	enum Kind { Move, Scale, Rotate }

	Kind kind;
	Vector3 from;
	Vector3 to;
	float time = 1;
	float delay;
	float elapsed;
	bool isLocal;
	bool running;

	public static Hashtable Hash(params object[] args){
		Hashtable h = new Hashtable();
		for(int i = 0; i + 1 < args.Length; i += 2)
			h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args){
		Launch(target, Kind.Move, (Vector3)args["position"], args);
	}

	public static void ScaleTo(GameObject target, Hashtable args){
		Launch(target, Kind.Scale, (Vector3)args["scale"], args);
	}

	public static void RotateTo(GameObject target, Hashtable args){
		Launch(target, Kind.Rotate, (Vector3)args["rotation"], args);
	}

	static void Launch(GameObject target, Kind kind, Vector3 to, Hashtable args){
		iTween tw = target.AddComponent<iTween>();
		tw.kind = kind;
		tw.to = to;
		if(args.Contains("time"))
			tw.time = Convert.ToSingle(args["time"]);
		if(args.Contains("delay"))
			tw.delay = Convert.ToSingle(args["delay"]);
		if(args.Contains("islocal"))
			tw.isLocal = (bool)args["islocal"];
	}

	void Update(){
		elapsed += Time.deltaTime;
		if(elapsed < delay)
			return;
		if(!running){
			running = true;
			from = Current();
			if(kind == Kind.Rotate)
				to = from + new Vector3(ShortestTurn(from.x, to.x), ShortestTurn(from.y, to.y), ShortestTurn(from.z, to.z));
		}
		// Progress is linear, and keys such as easetype or oncomplete are ignored in this stub,
		// whereas iTween eases with easeOutExpo unless told otherwise.
		float t = time > 0 ? Mathf.Clamp01((elapsed - delay) / time) : 1;
		Apply(Vector3.Lerp(from, to, t));
		if(t >= 1)
			Destroy(this);
	}

	static float ShortestTurn(float a, float b){
		float d = (b - a) % 360;
		if(d > 180)
			d -= 360;
		else if(d < -180)
			d += 360;
		return d;
	}

	Vector3 Current(){
		switch(kind){
		case Kind.Move: return isLocal ? transform.localPosition : transform.position;
		case Kind.Scale: return transform.localScale;
		default: return isLocal ? transform.localEulerAngles : transform.eulerAngles;
		}
	}

	void Apply(Vector3 v){
		switch(kind){
		case Kind.Move:
			if(isLocal)
				transform.localPosition = v;
			else
				transform.position = v;
			break;
		case Kind.Scale:
			transform.localScale = v;
			break;
		default:
			if(isLocal)
				transform.localEulerAngles = v;
			else
				transform.eulerAngles = v;
			break;
		}
	}
}
