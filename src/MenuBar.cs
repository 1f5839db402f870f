/*
 * Runs the food tray of the shop screen: it builds one clip per animation frame of the current
 * food group, shows a chosen subset of them on the tray, and lets the player scroll the tray or
 * drag pieces onto a build place. Start fills foodList so that each index equals its frame number;
 * SetSubsetActive then picks pieces into activeFoodsFmcList and lays them out. Each frame, Update
 * runs scrolling first and then either picks up a touched piece or moves the one being dragged. It
 * reports dropped pieces and dead-end pieces to the shared GameShopInside reference, which
 * setGameShopRef must supply before pieces can be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MenuBar : MonoBehaviour
{
	public FlashMovieClip tray;
	public FlashMovieClip foodOrig;
	public FlashMovieClip fridgeScrollBg;
	/// <summary>
	/// Indexed by frame number: entries below FoodConfigurator.minFrame are null and are skipped
	/// wherever the list is walked.
	/// </summary>
	public List<FlashMovieClip> foodList;
    public FlashMovieClip fingerHelp;
    /// <summary>
    /// Pieces currently offered on the tray, in selection order; dead-end checks and trayShadows
    /// use indexes into this list.
    /// </summary>
    public List<FlashMovieClip> activeFoodsFmcList;
	public Transform[] possiblePositions;
	public FlashMovieClip[] trayShadows;
    public Transform buildPlace;
    public int nbItemsInGroup = 10;
    public float xoff = 200;
    private int fingerHelpId;
    private bool trayEmpty;
    public bool mayClick;
    private float fridgeOffsetY;
	public GameShopInside myGamShopRef;
	private bool _act;
    public float accumDraggedDist;
    private Vector3 lastPos;
    /// <summary>
    /// Set when a drag starts, and passed on to the shop only when the piece is dropped near the
    /// build place.
    /// </summary>
    private bool isDeadEndPiece;

	void Start ()
	{
		// Every shadow starts hidden and transparent; ESetSubSetActive turns them on later.
		for (int i = 0; i < trayShadows.Length; i++)
		{
			trayShadows[i].gameObject.SetActive(false);
			trayShadows[i].alpha = 0;
			print("hiding shadow:: trayShadows[i] : " + trayShadows[i]);
		}

	    // The background keeps this vertical gap to the tray while scrolling; setPanMove adds it
	    // back each frame.
	    fridgeOffsetY = fridgeScrollBg.transform.position.y - tray.transform.position.y;


        foodList = new List<FlashMovieClip>();
		foodOrig.gotoAndStop(FoodConfigurator.curGroupName);
		// Padding with nulls makes a clone's list index equal its frame, e.g. with minFrame 5,
		// index 5 is foodOrig and shows frame 5.
		for (int j = 0; j < FoodConfigurator.minFrame; j++)
			foodList.Add(null);

		var sequence = foodOrig.getAnimationSequence(FoodConfigurator.curGroupName);
        // E.g. startframe 5 and endFrame 14 give 10 items, so the list grows to 15 entries: 5
        // nulls, foodOrig and 9 clones.
        nbItemsInGroup = sequence.endFrame - sequence.startframe + 1;
		foodList.Add(foodOrig);
		int trayItemId = 0;
        while (foodList.Count < (nbItemsInGroup + FoodConfigurator.minFrame))
		{
			// Clones share foodOrig's parent and scale, so they draw in the same container.
			GameObject dup = (GameObject)Instantiate(foodOrig.gameObject);
			dup.transform.parent = foodOrig.transform.parent;
			FlashMovieClip fmc = dup.GetComponent<FlashMovieClip>();
			fmc.transform.localScale = foodOrig.transform.localScale;
			foodList.Add(fmc);
		}

        Vector3 pos = foodOrig.transform.position;
		float yoff = .0f;
		int lr = 0;
		for (int i = 0; i < foodList.Count; i++)
		{
			FlashMovieClip fmc = foodList[i];
			if (fmc == null)
				continue;
			fmc.gotoAndStop(i);
            fmc.transform.position = pos + new Vector3(lr * yoff, 0, 0);
			fmc.createBoxCollider();
			fmc.transform.localScale = foodOrig.transform.localScale;
			fmc.meshGeneration = FlashDisplayObject.eMeshGenerationType.includeInParent;
            BoxCollider cbox = fmc.GetComponent<BoxCollider>();
            Vector3 center = cbox.center;
            // Shrinks the collider centre's vertical offset to 70%, moving the touch area toward
            // the pivot.
            center.y *= 0.7f;
            cbox.center = center;
			fmc.name = "food " + trayItemId;
			trayItemId++;
            lr++;
            if (lr >= 1)
            {
                pos.y -= yoff;
                lr = 0;
            }
		}
	}

	public void setGameShopRef (GameShopInside _gameShopRef) {
		myGamShopRef = _gameShopRef;
	}

    void Update()
    {
        // Nothing runs, not even scrolling, while the tray is inactive; the active setter also
        // slides it out of view.
        if (!_act)
            return;

        scrollUpdate();
        // Dead-end pieces are offered only once something is already built.
        if (myGamShopRef && myGamShopRef.buildList != null)
        {
            if (myGamShopRef.buildList.Count >= 1)
            {
                setDeadEndPieceVisibility(true);
            }
            else
            {
                setDeadEndPieceVisibility(false);
            }
        }
        
        if (mayClick) {
			// Not dragging: look for a touch that starts a drag, or a tap that removes an
			// assembled item.
			if (!isDragging) {
                int numtouch = Utils.GetNumInputPoints();
                for (int i = 0; i < numtouch; i++)
                {
                    Vector2 point = Utils.GetInputPoint(i);


                    Ray pickRay = Camera.mainCamera.ScreenPointToRay(point);
				RaycastHit[] hits = Physics.RaycastAll(pickRay);
				foreach (RaycastHit hit in hits)
				{
                        for (int j = 0; j < activeFoodsFmcList.Count; j++)
                        {
                            FlashMovieClip f = activeFoodsFmcList[j];
							if (hit.collider == f.collider)
							{
								// A piece still tweening back to the tray cannot be grabbed; the
								// whole update ends for this frame.
								if (f.GetComponent<iTween>() != null)
								{
									return;
								}
								clickedItem = f;
								// Keeps the finger's offset from the piece's pivot so the piece
								// does not jump to the touch point.
								grabOffset = hit.point - f.transform.position;
								dragTouchStartX = hit.point.x;
								print(" BRICK ID: : " + j);
                           	 	isDeadEndPiece = false;
							// For these groups, fixed slots in activeFoodsFmcList hold the
							// dead-end pieces, matching setDeadEndPieceVisibility.
							if (FoodConfigurator.curGroupName == "is")
								{
									if (j == 21 || j == 9)
									{
										isDeadEndPiece = true;
									}
								}
								else if (FoodConfigurator.curGroupName == "burger")
								{
								} else if (FoodConfigurator.curGroupName == "kage" && activeFoodsFmcList != null)
								{
									if (j == 23 || j == 28)
									{
										isDeadEndPiece = true;
									}
								}
								// The drag plane faces the camera through the hit point, so the
								// piece moves at its grabbed depth.
								dragPlane = new Plane(new Vector3(0, 0, -1), hit.point);

                                dragTouch = Utils.GetTouch(i);
								isDragging = true;
								clickedItem.meshGeneration = FlashDisplayObject.eMeshGenerationType.useSharedMesh;
								// Stored in local space because the return tween is run with
								// islocal true.
								origPosition = f.transform.localPosition;
								// If j has no shadow, clickedItemTrayShadow keeps whatever it held
								// before.
								if (j < trayShadows.Length)
								{
									clickedItemTrayShadow = trayShadows[j];
								}
								break;
							}
                            dragTouchStartX = hit.point.x;
						}
						if (clickedItem != null)
						{
							break;
						}
						FlashMovieClip foodImPointingAt = hit.collider.GetComponent<FlashMovieClip>();

						// Tapping an assembled item removes only the last assembled one, whichever
						// was hit, once per touch: on the frame it begins.
						if (myGamShopRef.isAnAssembledItem(foodImPointingAt) && Utils.GetInputPointDown(i))
						{
							
							myGamShopRef.popLastAssembledItem();
							break;
						}
					
                        // Reached for any hit that neither grabbed a piece nor removed an
                        // assembled item; it resets the drag measures for the next drag.
                        dragTouchIsActive = false;
                        accumDraggedDist = 0;
				        lastPos = new Vector3();
					}
				}
					
			} else if (isDragging)
			{
                if (dragTouch.GetUp()) {
                    dragTouchIsActive = false;
					clickedItem.meshGeneration = FlashDisplayObject.eMeshGenerationType.includeInParent;
                     //object wasn't dropped
                    Vector3 distTo = clickedItem.transform.position - buildPlace.position;
                    // Released more than 125 units to the side of the build place: the piece
                    // tweens back to its tray slot and its shadow fades back in.
                    if(Mathf.Abs( distTo.x) > 125)
                    {
                        iTween.MoveTo(clickedItem.gameObject, iTween.Hash("position",origPosition, "time",.5f,"islocal",true));
                        // Clearing the selection here means HasSelectedItem reports only pieces
                        // dropped at the build place.
                        clickedItem = null;
                        clickedItemTrayShadow.alpha = 0;
                        clickedItemTrayShadow.gameObject.SetActive(true);
						StartCoroutine("PutBackShadow");


                    } else if (accumDraggedDist < 12)
                    {
                        // A short tap and a longer drag are handled the same way: the piece is
                        // hidden and the shop learns whether it was a dead end.
                        checkForDeadEnd();
                        clickedItem.gameObject.SetActive(false);
                        
                    }
                    else
                    {
                        checkForDeadEnd();

                        clickedItem.gameObject.SetActive(false);

                    }
                    


					isDragging = false;						

				}
				else {
                    //update position to match drag
                    Vector2 point = dragTouch.GetPoint();

                    Ray rayToPlane = Camera.mainCamera.ScreenPointToRay(point);
                    float distanceToPlane;
					dragPlane.Raycast(rayToPlane, out distanceToPlane);
					Vector3 newPos = rayToPlane.origin + (rayToPlane.direction * distanceToPlane) - grabOffset;
                    // Distance travelled is summed as |dx| + |dy| per frame; it decides between a
                    // tap and a drag on release.
                    accumDraggedDist += Mathf.Abs( lastPos.x - newPos.x);
                    accumDraggedDist += Mathf.Abs(lastPos.y - newPos.y);
                    lastPos = newPos;

                    if (!dragTouchIsActive)
                    {
                        float td = Mathf.Abs( newPos.x - dragTouchStartX) ;
                        // The piece starts following the finger only after it has moved more than
                        // 63 units sideways; this also ends any tray scroll and hides its shadow.
                        if (td > 63)
                        {
                            dragTouchIsActive = true;
                            isScrolling = false;
                            clickedItemTrayShadow.gameObject.SetActive(false);

                        }
                    }
                    else
                    {
                        clickedItem.transform.position = newPos;
                        // Crossing x = 800 turns the buying character toward the side the piece is
                        // on.
                        if (newPos.x > 800 && curchar.curside == 0)
                        {
                            curchar.AttentionSide(1);
                        }
                        else if (newPos.x < 800 && curchar.curside == 1)
                        {
                            curchar.AttentionSide(0);
                        }
                    }


                    oldPos = newPos;

                }
			}
		}

        Ray edgeRay = Camera.mainCamera.ScreenPointToRay(new Vector3(Camera.mainCamera.pixelWidth,Camera.mainCamera.pixelHeight/2, 0));
        edgeRay.direction *= 10;
        Debug.DrawRay(edgeRay.origin, edgeRay.direction);
        Vector3 mypos = transform.position;
        mypos.x = edgeRay.origin.x + curXoff ;
        // curXoff eases toward xoff each frame: from 400 toward 0 with deltaTime 0.02, it moves
        // 400 × 0.4 = 160, to 240.
        curXoff += (xoff - curXoff) * Time.deltaTime * 20;
        
    }

    /// <summary>
    /// Returns the piece last released at the build place, but only while no drag is in progress.
    /// </summary>
    public FlashMovieClip HasSelectedItem()
    {
        if (isDragging)
            return null;
        return clickedItem;
    }

    void checkForDeadEnd ()
	{
        myGamShopRef.lastPlacedIsDeadendPiece = isDeadEndPiece;
	}

	private FlashMovieClip clickedItem;
	private Vector3 grabOffset;
	private bool isDragging;
	private Plane dragPlane;
	private Utils.UtilTouch dragTouch;
	private Vector3 origPosition;
	private FlashMovieClip clickedItemTrayShadow;
    public bool isScrolling;
    private Plane scrollPlane;

    private Utils.UtilTouch scrollTouch;
    private float oldScrollHitPosY;
    private float scrollVelY;
    /// <summary>
    /// setPanMove overwrites both limits on every call.
    /// </summary>
    private float scrollMinY = 296;
    private float scrollMaxY = 2874;
    private float dragTouchStartX;
    private bool dragTouchIsActive;
    private Vector3 oldPos;
    [HideInInspector]
    public BuyingCharacter curchar;

    /// <summary>
    /// Scrolling starts only when a touch begins on the fridge background; later frames turn the
    /// finger's vertical motion into tray movement.
    /// </summary>
    void scrollUpdate()
    {
        if (!isScrolling)
        {
            setPanMove(0);
            int numtouch = Utils.GetNumInputPoints();
            for (int i = 0; i < numtouch; i++)
            {
                Vector2 point = Utils.GetInputPoint(i);
                Ray pickRay = Camera.mainCamera.ScreenPointToRay(point);

                RaycastHit[] hits = Physics.RaycastAll(pickRay);
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider == fridgeScrollBg.collider)
                    {
                        scrollPlane = new Plane(new Vector3(0, 0, -1), hit.point);
                        scrollTouch = Utils.GetTouch(i);
                        if (scrollTouch.myTouch.phase == TouchPhase.Began)
                        {
                            isScrolling = true;
                            // Zero marks "no previous sample", so the first frame of a scroll
                            // moves nothing.
                            oldScrollHitPosY = 0;
                            break;
                        }
                    }
                }
            }
        }
        else if (isScrolling)
        {
            if (scrollTouch.GetUp())
            {
                isScrolling = false;
            }
            else
            {
                //update position to match drag
                Vector2 point = scrollTouch.GetPoint();
                Ray rayToPlane = Camera.mainCamera.ScreenPointToRay(point);
                float distanceToPlane;
                scrollPlane.Raycast(rayToPlane, out distanceToPlane);
                // grabOffset is the same each frame, so it cancels out of the vertical delta.
                Vector3 newPos = rayToPlane.origin + (rayToPlane.direction * distanceToPlane) - grabOffset;
                if (oldScrollHitPosY != 0) { 
					float deltaY = newPos.y - oldScrollHitPosY;
					setPanMove(deltaY );
                }
                oldScrollHitPosY = newPos.y;
               
            }
        }
    }

    /// <summary>
    /// Moves the tray by deltaPosY, or lets it coast when idle, and keeps it inside the group's
    /// vertical range.
    /// </summary>
    void setPanMove(float deltaPosY)
    {
        scrollMinY = 260;
        if (FoodConfigurator.curGroupName == "burger")
        {
            scrollMaxY = 834;
        }
        else if (FoodConfigurator.curGroupName == "kage")
        {
            scrollMaxY = 2874;
        }
        else if (FoodConfigurator.curGroupName == "is")
        {
            scrollMaxY = 2251;
        }

        float scrollCurY = tray.transform.position.y + deltaPosY;
        // Coasting: the speed decays by 0.932 per frame, e.g. 10 becomes 9.32; past a limit, 3% of
        // the overshoot is taken off the speed and the tray is held at the limit.
        if (deltaPosY == 0 && !isScrolling)
        {
            scrollVelY *= 0.932f;
            scrollCurY += scrollVelY;
            if (scrollCurY > scrollMaxY)
            {
                float ovSpeed = scrollCurY - scrollMaxY;
                scrollVelY -= ovSpeed * 0.03f;
                scrollCurY = scrollMaxY;
            }
            else if (scrollCurY < scrollMinY)
            {
                float ovSpeed = scrollCurY - scrollMinY;
                scrollVelY -= ovSpeed * 0.03f;
                scrollCurY = scrollMinY;
            }
        }
        else
        {
            // While the finger drags, the last delta becomes the speed, so the tray keeps moving
            // after release.
            scrollVelY = deltaPosY;
			if (scrollCurY > scrollMaxY)
			{
				float ovSpeed = scrollCurY - scrollMaxY;
				scrollCurY = scrollMaxY + ovSpeed*0.03f;
				scrollVelY -= ovSpeed * 0.03f;
				scrollCurY = scrollMaxY;
			}
			else if (scrollCurY < scrollMinY)
			{
				float ovSpeed = scrollCurY - scrollMinY;
				scrollCurY = scrollMinY + ovSpeed*0.03f;
				scrollVelY = -ovSpeed * 0.03f;
				scrollCurY = scrollMinY;
			}
        }
        Vector3 pos = new Vector3();
        pos.x = tray.transform.position.x;
        pos.y = scrollCurY;
        
        pos.z = tray.transform.position.z;

        tray.transform.position = pos;

        pos = new Vector3 ();
        pos.x = fridgeScrollBg.transform.position.x;
        // The background follows the tray at the gap measured in Start.
        pos.y = tray.transform.position.y + fridgeOffsetY; 
        pos.z = fridgeScrollBg.transform.position.z;
        fridgeScrollBg.transform.position = pos;

    }


	/// <summary>
	/// After a 0.1 s delay, each shadow copies the frame and scale of its active piece; landed is
	/// set true before the first pass, so the loop runs once.
	/// </summary>
	IEnumerator PutBackShadow()
	{
		yield return new WaitForSeconds(0.1f);

		// wait and put back the shadow..
		bool landed = false;
		while (!landed)
		{
			landed = true;
			for (int j = 0; j < activeFoodsFmcList.Count; j++)
			{
				// Stops at the smallest of nbItemsInGroup, the active piece count and the shadow
				// count.
				if (j >= nbItemsInGroup) break;
				if (j >= activeFoodsFmcList.Count) break;
				if (j >= trayShadows.Length) break;
				FlashMovieClip food = this.activeFoodsFmcList[j];
				FlashMovieClip shadow = this.trayShadows[j];
				shadow.gotoAndStop((int)food.curFrame);
				shadow.transform.localScale = food.transform.localScale;
				shadow.alpha = 1;
			}
			yield return null;
		}
	}

	public bool active
	{
		get { return _act; }
		set {
			_act = value;
			// Activating slides the tray in (offset 0); deactivating slides it out to 400.
			xoff = (_act)? 0 : 400;
		}
	}

    private float curXoff = 400;

    /// <summary>
    /// Undo stays off and the selection is cleared until ESetSubSetActive finishes laying out the
    /// new pieces.
    /// </summary>
    public void SetSubsetActive (int foodStep, int nbVisible , FoodConfigurator mustContain)
	{
		myGamShopRef.mayUndo = false;
		clickedItem = null;

        StartCoroutine(ESetSubSetActive(foodStep, nbVisible, mustContain));
        setDeadEndPieceVisibility(false);

    }
    /// <summary>
    /// The index checks require enough active pieces, so the fixed slots exist; the burger group
    /// has no dead-end pieces.
    /// </summary>
    public void setDeadEndPieceVisibility(bool visible)
    {
       if (FoodConfigurator.curGroupName == "is")
        {
            if (activeFoodsFmcList != null && activeFoodsFmcList.Count > 21)
            {
                activeFoodsFmcList[21].visible = visible;
                trayShadows[21].visible = visible;

                activeFoodsFmcList[9].visible = visible;
                trayShadows[9].visible = visible;
            }
        }
        else if (FoodConfigurator.curGroupName == "burger")
        {
            
        }
        else if (FoodConfigurator.curGroupName == "kage" && activeFoodsFmcList != null && activeFoodsFmcList.Count > 28)
        {
                activeFoodsFmcList[23].visible = visible;
                trayShadows[23].visible = visible;

                activeFoodsFmcList[28].visible = visible;
                trayShadows[28].visible = visible;
		}
    }

	IEnumerator ESetSubSetActive (int foodStep, int nbVisible , FoodConfigurator mustContain)
	{
		float delayTiming = 0;
		FlashSoundEventHandler fse = GetComponent<FlashMovieClip>().mother.GetComponent<FlashSoundEventHandler>();
		// With nbVisible 0, nothing is built and undo is simply turned back on.
		if (nbVisible > 0)
		{

			activeFoodsFmcList = new List<FlashMovieClip>();

			print(" XXXXXXXXXXXXXXXX   start  ESetSubSetActive  nbVisible: " + nbVisible);
			int[] pieceidlist = FoodConfigurator.allPieces;
			int nextListId = 0;
			// Pieces are taken in order from FoodConfigurator.allPieces; past its end, the last id
			// is reused.
			for (int x = 0; x < nbVisible; x++)
			{
				bool alreadyUsed = true;
				int count = 0;
				FlashMovieClip candidate = null;
				while (alreadyUsed && count < 100)
				{
					alreadyUsed = false;
					if (nextListId >= pieceidlist.Length)
					{
						nextListId = pieceidlist.Length - 1;
					}
					int idx = pieceidlist[nextListId];
					candidate = this.foodList[idx];

					foreach (FlashMovieClip fmc in activeFoodsFmcList)
					{
						if (fmc == candidate)
						{
							alreadyUsed = true;
							break;
						}
					}

					count++;
				}
				if (candidate != null)
				{
					activeFoodsFmcList.Add(candidate);
				}
				nextListId++;
			}


			delayTiming = 0;
			// The tray's own animation and the finger hint play only the first time pieces are
			// shown.
			if(!trayEmpty)
			{
				//tray goes away
				tray.play(string.Empty, false, false);

				trayEmpty = true;
				delayTiming = 0.5f;
                fingerHelp.play("finger_drag_horizontal", false, false);
                fingerHelpId++;
			}

                 int side = UnityEngine.Random.Range(0, 10) < 5 ? -1 : 1;
			int shadIdx = 0;
			int nextLocidx = 0;
			// Tray slots are filled in foodList (frame) order, so possiblePositions needs at least
			// as many entries as active pieces.
			foreach (FlashMovieClip fmc in foodList)
			{
				if (activeFoodsFmcList.IndexOf(fmc) >= 0)
				{
					int locidx = nextLocidx;
					nextLocidx++;
					Transform foodParent = possiblePositions[locidx];
					fmc.transform.parent = foodParent.parent;
					Vector3 pos = possiblePositions[locidx].position;
					fmc.gameObject.SetActive(true);
					fmc.transform.position = pos;
					fmc.putOnTop();
					
					//init animation
					float scal = 0.81f;
					fmc.transform.localScale = new Vector3(scal, scal, scal);

					shadIdx++;
					delayTiming += 0.1f;
                    side = -side;
				}
			}

			// Shadow i copies the frame and scale of activeFoodsFmcList[i]; pieces beyond the
			// shadow count get none.
			for (int i = 0; i < this.activeFoodsFmcList.Count; i++)
			{
				if (i >= trayShadows.Length) continue;
				trayShadows[i].gameObject.SetActive(true);
				trayShadows[i].alpha = 1;
				if (i >= trayShadows.Length) continue;
				FlashMovieClip food = this.activeFoodsFmcList[i];
				FlashMovieClip shadow = this.trayShadows[i];

				shadow.gotoAndStop((int)food.curFrame);
				shadow.transform.localScale = food.transform.localScale;
			}
			print(".............FINISHED landing blocks");
		}
		myGamShopRef.mayUndo = true;
		yield return null;
	}


}
