// Stand-ins for the two analytics SDKs the game reports to: PelraVex (a session and events) and
// CapeAnalytics (events). Nothing is sent; each records what it is given and logs it.
using System.Collections.Generic;
using UnityEngine;

public static class PelraVex {

	public static bool sessionStarted;
	public static readonly List<string> events = new List<string>();

	public static void StartSession(string appKey){
		sessionStarted = true;
		Debug.Log("PelraVex session started: " + appKey);
	}

	public static void LogEvent(string eventName){
		events.Add(eventName);
		Debug.Log("PelraVex event: " + eventName);
	}
}

public static class CapeAnalytics {

	public static readonly List<string> events = new List<string>();

	public static void LogEvent(string eventName){
		events.Add(eventName);
		Debug.Log("CapeAnalytics event: " + eventName);
	}
}
