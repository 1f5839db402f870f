using UnityEngine;

public class FlashDisplayObject : MonoBehaviour {

	//how should the mesh of this obj be created?
	[System.Serializable]
	public enum eMeshGenerationType 
	{
		useSharedMesh, //the mesh of the object is directly taken from the flash-library
		ownMeshInEditorOnly, //a mesh is generated in the editor (in edit mode)
		ownMesh, //a mesh is generated at edit time and in play mode
		includeInParent,
		includeInTopmostMovieClip
	}
	public eMeshGenerationType meshGeneration = eMeshGenerationType.ownMesh;


	#region variables

	public string instanceName;
	public int depth;
	public bool visible = true;
	
	public bool meshUpdateEnabled = true; //fast switch for turning off mesh updates, only makes sense with  eMeshGenerationType::ownMesh
    public FlashDisplayObject displayInMovieclip = null;
	#endregion
	
	#region methods

	void Start()
	{
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public virtual void MeshNeedsUpdate()
    {

    }

    public virtual void SetMother(FlashAnimationManager newmother)
    {

    }

    public virtual FlashAnimationManager GetMother()
    {
        return null;
    }

    void LateUpdate()
    {
        // The MeshFilter lookup runs once; if none is found, every later frame returns at the next
        // check, so adding a filter afterwards is not picked up.
        if (!gotfilter)
        {
            mfilt = GetComponent<MeshFilter>();
            gotfilter = true;
        }
        if (!mfilt)
            return;
        if (!mfilt.sharedMesh)
            return;

        // The switch-off happens only in a frame where a shared mesh exists, so the pending
        // request waits until one is assigned.
        if (disableMeshUpdateAfterUpdate)
        {
            meshUpdateEnabled = false;
            disableMeshUpdateAfterUpdate = false;
        }
    }
    private bool disableMeshUpdateAfterUpdate = false;
    public void DisableMeshGenerationAfterNextUpdate()
    {
        // Re-enables updates first so the one remaining update actually runs before LateUpdate
        // turns them off.
        meshUpdateEnabled = true;
        disableMeshUpdateAfterUpdate = true;
    }
    #endregion

    bool gotfilter = false;
    MeshFilter mfilt;
}
