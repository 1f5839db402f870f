/*
 * Holds an inspector-assigned list of PopItem components and has no behaviour of its own.
 */
using UnityEngine;

public class PopItemGroup : MonoBehaviour
{
	public PopItem[] items;

	void Start()
	{
	}

	void Update()
	{
	}
}
