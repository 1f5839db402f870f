/*
 * Plays this object's clip when it is clicked or touched: the first touch is used if there is one,
 * otherwise the mouse. It acts only when Fire1 went down this frame and the nearest raycast hit is
 * this object.
 */
using UnityEngine;

public class PlayAnimOnClick : MonoBehaviour {

    public string anim_frame;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnMouseDown()
    {

        Vector3 mousePos = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            mousePos = Input.GetTouch(0).position;
        }

        if (Input.GetButtonDown("Fire1"))
        {
            Ray rayForCursor;
            RaycastHit hit;

            rayForCursor = Camera.mainCamera.ScreenPointToRay(mousePos);
            if (Physics.Raycast(rayForCursor, out hit))
            {
                if (hit.collider.gameObject == this.gameObject)
                {
                    FlashMovieClip curFMC = hit.collider.gameObject.GetComponent<FlashMovieClip>();
                    // An empty anim_frame plays from frame 0; otherwise the named label plays
                    // once.
                    if (anim_frame == "")
                    {
                        curFMC.play(0);    //play over and stop
                    }
                    else
                    {
                        curFMC.play(anim_frame, false, false);    //play over and stop
                    }
                }
            }
        }
    }
    void OnMouseUp()
    {
    }
}
