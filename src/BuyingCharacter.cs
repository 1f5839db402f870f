using UnityEngine;

/// <summary>
/// A customer beside its clip: walks in from where it stands to a counter slot and is then ready to
/// order; while its clip plays "walkOut" it walks back to where it came from.
/// </summary>
public class BuyingCharacter : MonoBehaviour {

	public enum eCharacterState {
		semi,
		idle,
		approaching,
		readyToOrder,
		finished
	}

	public eCharacterState state = eCharacterState.semi;
	public int destinationPosition;
	public int curside;

	// Local positions of the counter slots, by slot number.
	public Vector3[] slots;
	public float speed = 300f;

	private Vector3 door;
	private FlashMovieClip clip;

	void Awake(){
		clip = GetComponent<FlashMovieClip>();
		door = transform.localPosition;
	}

	public void WalkToPosition(int pos){
		destinationPosition = pos;
		state = eCharacterState.approaching;
		clip.play("walk", true);
	}

	public void AttentionSide(int side){
		curside = side;
		clip.gotoAndStop(side == 1 ? "attention" : "idle");
	}

	void Update(){
		if(state == eCharacterState.approaching){
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, slots[destinationPosition], speed * Time.deltaTime);
			if(transform.localPosition == slots[destinationPosition]){
				state = eCharacterState.readyToOrder;
				clip.gotoAndStop("idle");
			}
		}
		else if(state == eCharacterState.finished && clip.currentLabel == "walkOut")
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, door, speed * Time.deltaTime);
	}
}
