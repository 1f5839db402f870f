using UnityEngine;

public class VersionNumberDisplay : MonoBehaviour {
	
	MeshRenderer mr;

	// Use this for initialization
	void Start () {

		mr = GetComponent<MeshRenderer>();
		
		TextMesh tm = GetComponent<TextMesh>();
		tm.text = FenlatiaCinema.VIDEODLC_VERSION.ToString();
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The version number shows only while five or more fingers touch the screen.
		if(Input.touchCount >=5 )
		{
			mr.enabled=true;
		}
		else
		{
			mr.enabled = false;
		}
	}
}
