using UnityEngine;
using System.Collections.Generic;

namespace CapeVideoDLC
{
	/// <summary>
	/// The row of video tiles: a finger or mouse drag scrolls it sideways, from the first tile to the
	/// last.
	/// </summary>
	public class VideoPreviewHolder : MonoBehaviour {

		List<VideoItem> items = new List<VideoItem>();
		Vector3 startPos;
		Vector3 lastMousePos;

		void Start ()
		{
			startPos = transform.localPosition;
		}

		public void AddVideoItem(VideoItem item)
		{
			items.Add(item);
		}

		void Update ()
		{
			if(Input.GetMouseButtonDown(0))
			{
				lastMousePos = Input.mousePosition;
			}
			else if(Input.GetMouseButton(0) && items.Count > 0)
			{
				Vector3 pos = transform.localPosition;
				pos.x += Input.mousePosition.x - lastMousePos.x;
				float furthest = items[items.Count-1].transform.localPosition.x;
				pos.x = Mathf.Clamp(pos.x, startPos.x - furthest, startPos.x);
				transform.localPosition = pos;
				lastMousePos = Input.mousePosition;
			}
		}
	}
}
