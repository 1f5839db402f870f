using UnityEngine;

/// <summary>
/// Marks an object the Hint may point at; the scene sets IsActive on the one to tap next.
/// </summary>
public class Hintable : MonoBehaviour {

	public bool IsActive;
}
