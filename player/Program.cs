using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The start: builds the boot scene that the engine would load first, registers the scenes, and
/// turns input commands into the engine's frames.
/// </summary>
public static class Player {

	public static void Start(string scene){
		Engine.Clear();
		OutsideScenes.Register();
		MakeFoodScene.Register();
		CinemaScene.Register();
		Main.isLoadedFromScene = scene != null;
		Main.isLoadedFromSceneName = scene ?? string.Empty;
		BuildBoot();
	}

	// Main with its children: the clips' manager (loader, fade layers, icons, back arrow), the
	// camera, the cross promotion and the version number.
	static void BuildBoot(){
		GameObject go = new GameObject("Main");
		Main main = go.AddComponent<Main>();

		FlashAnimationManager fam = SceneKit.Manager("FlashAnimation_Main");
		fam.transform.parent = go.transform;
		OutsideScenes.Set(main, "loader", SceneKit.Clip(fam, "boot_loader", "loader", new Vector3(512, 384, -5)));
		OutsideScenes.Set(main, "blackFadeLayer", SceneKit.Clip(fam, "boot_blackfade", "blackFadeLayer", new Vector3(512, 384, -4)));
		OutsideScenes.Set(main, "greenFadeLayer", SceneKit.Clip(fam, "boot_greenfade", "greenFadeLayer", new Vector3(512, 384, -3)));
		OutsideScenes.Set(main, "icons", SceneKit.Clip(fam, "boot_icons", "icons", new Vector3(512, 384, -2)));
		FlashMovieClip arrow = SceneKit.Clip(fam, "boot_backarrow", "backarrow", new Vector3(50, 718, -6), true);
		OutsideScenes.Set(main, "backarrow", arrow.gameObject.AddComponent<BackArrow>());

		GameObject cam = new GameObject("mycam");
		cam.tag = "MainCamera";
		cam.transform.parent = go.transform;
		cam.transform.position = new Vector3(512, 384, -10);
		main.mycam = cam.AddComponent<Camera>();
		main.mycam.orthographic = true;
		main.mycam.orthographicSize = 384;

		new GameObject("CrossPromotion").AddComponent<CrossPromotionController>().transform.parent = go.transform;

		GameObject version = new GameObject("VersionNumber");
		version.transform.parent = go.transform;
		version.transform.position = new Vector3(900, 30, -7);
		version.AddComponent<TextMesh>();
		version.AddComponent<MeshRenderer>();
		version.AddComponent<VersionNumberDisplay>();
	}

	// Runs one command and the frames it needs; false on quit.
	public static bool Command(string line){
		// A name with spaces is written in double quotes, e.g. tap "food 3".
		string[] w = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
		if(w.Length == 0)
			return true;
		switch(w[0]){
		case "tap":
			Vector2 p = PointOf(w[1]);
			Engine.Press(0, p);
			Engine.Step();
			Engine.Step();
			Engine.Release(0);
			Engine.Step();
			break;
		case "drag":
			Vector2 from = PointOf(w[1]);
			Vector2 to = PointOf(w[2]);
			Engine.Press(0, from);
			Engine.Step();
			for(int i = 1; i <= 20; i++){
				Engine.Move(0, Vector2.Lerp(from, to, i / 20f));
				Engine.Step();
			}
			Engine.Release(0);
			Engine.Step();
			break;
		case "touch":
			int n = int.Parse(w[1]);
			for(int i = 0; i < n; i++)
				Engine.Press(i, new Vector2(5 + i * 10, 5));
			Engine.Step();
			for(int i = 0; i < n; i++)
				Engine.Release(i);
			Engine.Step();
			break;
		case "key":
			Engine.Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
			Engine.Step();
			break;
		case "wait":
			Engine.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture));
			break;
		case "show":
			foreach(FlashMovieClip fmc in UnityEngine.Object.FindObjectsOfType<FlashMovieClip>())
				Console.WriteLine(fmc.name + " frame " + (int)fmc.curFrame + " label " + fmc.currentLabel + (fmc.isPlaying ? " playing" : " stopped"));
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("unknown command: " + line);
			break;
		}
		return true;
	}

	static Vector2 PointOf(string name){
		GameObject go = GameObject.Find(name);
		if(go == null)
			throw new ArgumentException("no active object " + name);
		// Of several with that name (the cinema's tiles), the one nearest the screen's centre.
		Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);
		Vector2 best = Engine.ScreenPointOf(go);
		foreach(Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()){
			if(t.name != name)
				continue;
			Vector2 p = Engine.ScreenPointOf(t.gameObject);
			if((p - centre).magnitude < (best - centre).magnitude)
				best = p;
		}
		return best;
	}
}

public static class Program {

	public static void Main(string[] args){
		Player.Start(args.Length > 0 ? args[0] : null);
		// A second argument is the food subset that 020's food buttons would have chosen.
		if(args.Length > 1)
			FoodConfigurator.SetFoodSubset(int.Parse(args[1]));
		Engine.Step();
		Engine.Step();
		string line;
		while((line = Console.ReadLine()) != null){
			try {
				if(!Player.Command(line))
					break;
			} catch(ArgumentException e) {
				Console.WriteLine(e.Message);
			}
		}
		Application.Quit();
	}
}
