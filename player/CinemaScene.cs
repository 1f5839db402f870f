/*
 * Registers a builder under "CinemaScene" in Engine.Scenes. The builder makes an orthographic
 * camera, a CameraPositionManager whose named children hold the camera's positions, and a "Cinema"
 * object whose FenlatiaCinema fields are filled with clips from the scene's manager, a row holder
 * and one tile. The Cinema object stays inactive while its components and fields are set. Its
 * components' Awake and OnEnable therefore run only after everything is in place.
 */
using CapeVideoDLC;
using net.cape.videodlc.common;
using UnityEngine;

/// <summary>
/// "CinemaScene": the cinema controller with its loader, its own camera and the camera's named
/// positions, the backgrounds, and the row of video tiles with the template tile.
/// </summary>
public static class CinemaScene {

	public static void Register(){
		Engine.Scenes["CinemaScene"] = Build;
	}

	static void Build(){
		FlashAnimationManager fam = SceneKit.Manager("FlashAnimation_CinemaScene");

		GameObject cam = new GameObject("cinemacam");
		cam.tag = "MainCamera";
		Camera camera = cam.AddComponent<Camera>();
		camera.orthographic = true;
		// Half the view height is 384, so the view is 768 units tall and fits the 512,384 centres
		// used below.
		camera.orthographicSize = 384;

		CameraPositionManager camPosMan = new GameObject("camPosMan").AddComponent<CameraPositionManager>();
		camPosMan.cam = camera;
		Position(camPosMan, "start", new Vector3(512, 1100, -10));
		Position(camPosMan, "playmovie", new Vector3(512, 384, -10));
		// Differs from playmovie only in z, -5 against -10.
		Position(camPosMan, "playzoom", new Vector3(512, 384, -5));
		// The camera starts at "start", 716 units above playmovie, read back from the child so
		// both share one value.
		cam.transform.position = camPosMan.transform.FindChild("start").position;

		GameObject go = new GameObject("Cinema");
		go.SetActive(false);
		go.AddComponent<XMLLoader>();
		FenlatiaCinema cinema = go.AddComponent<FenlatiaCinema>();
		cinema.camPosMan = camPosMan;
		// z orders the layers: cinemabg at 10 is farthest from the camera at -10, then screenBG at
		// 5, the row at 0 and darkener at -3.
		cinema.cinemabg = SceneKit.Clip(fam, "cinema_bg", "cinemabg", new Vector3(512, 384, 10));
		cinema.screenBG = SceneKit.Clip(fam, "cinema_screenbg", "screenBG", new Vector3(512, 384, 5));
		cinema.darkener = SceneKit.Clip(fam, "cinema_darkener", "darkener", new Vector3(512, 384, -3));

		cinema.videoPreviewHolder = new GameObject("videoPreviewHolder").AddComponent<VideoPreviewHolder>();
		Transform row = cinema.videoPreviewHolder.transform;
		// Parented to the manager, so the row moves with it.
		row.parent = fam.transform;
		row.position = new Vector3(512, 384, 0);
		// The clip is made at zero, then put under the row at local zero, its centre.
		cinema.loadingItem = SceneKit.Child(SceneKit.Clip(fam, "cinema_loading", "loadingItem", Vector3.zero), row, Vector3.zero);

		// The single tile is set on cinema.videoItem, with its own tap area, button, meter and
		// preview plane.
		GameObject tile = new GameObject("videoItem");
		tile.transform.parent = row;
		tile.transform.localPosition = Vector3.zero;
		BoxCollider box = tile.AddComponent<BoxCollider>();
		box.size = new Vector3(640, 400, 10);
		VideoItem item = tile.AddComponent<VideoItem>();
		item.videoButton = SceneKit.Child(SceneKit.Clip(fam, "cinema_videobutton", "videoButton", Vector3.zero), tile.transform, new Vector3(0, 0, -2));
		// The meter sits 150 below the tile's centre. At z -2 it is in front of the preview plane
		// at -1, like the button.
		item.progressMeter = SceneKit.Child(SceneKit.Clip(fam, "cinema_progressmeter", "progressMeter", Vector3.zero), tile.transform, new Vector3(0, -150, -2));
		GameObject plane = SceneKit.Child(new GameObject("previewplane").transform, tile.transform, new Vector3(0, 0, -1)).gameObject;
		plane.AddComponent<MeshFilter>();
		item.previewplane = plane.AddComponent<MeshRenderer>();
		// Each build makes a new material with the Unlit/Texture shader.
		item.previewplane.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
		cinema.videoItem = item;

		// Activating last runs the deferred Awake and OnEnable calls with every field set.
		go.SetActive(true);
	}

	/// <summary>
	/// The child's name is what MoveCameraToPosition later looks up. The world position is set
	/// after parenting, so it holds as given.
	/// </summary>
	static void Position(CameraPositionManager camPosMan, string name, Vector3 position){
		Transform t = new GameObject(name).transform;
		t.parent = camPosMan.transform;
		t.position = position;
	}
}
