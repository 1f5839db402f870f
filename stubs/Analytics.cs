// Stand-ins for the two analytics SDKs the game reports to: PelraVex (a session and events) and
// CapeAnalytics (events). Nothing is sent; each logs what it is given, PelraVex records that its
// session started.
using UnityEngine;

public static class PelraVex {

	public static bool sessionStarted;

	public static void StartSession(string appKey){
		sessionStarted = true;
		Debug.Log("PelraVex session started: " + appKey);
	}

	public static void LogEvent(string eventName){
		Debug.Log("PelraVex event: " + eventName);
	}
}

public static class CapeAnalytics {

	public static void LogEvent(string eventName){
		Debug.Log("CapeAnalytics event: " + eventName);
	}
}
