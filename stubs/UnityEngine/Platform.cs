// Stand-in for UnityEngine: Application, PlayerPrefs (a file), WWW (HttpClient, file://), Handheld (logs the movie) and Debug (the console); nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {

	public static class Application {
		internal static string defaultDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "player-persistent");

		public static string persistentDataPath { get; set; } = defaultDataPath;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isLoadingLevel { get { return Engine.pendingLoad != null; } }

		public static AsyncOperation LoadLevelAsync(string levelName){
			if(Engine.HasScene(levelName)){
				Engine.pendingLoad = levelName;
				Engine.pendingLoadFrame = Engine.CurrentFrame;
			}
			return new AsyncOperation();
		}

		public static void LoadLevelAdditive(string levelName){
			if(Engine.HasScene(levelName)) Engine.pendingAdditive.Add(levelName);
		}

		// Sends OnApplicationQuit to every script, as the engine does on shutdown.
		public static void Quit(){
			// Only the OnApplicationQuit messages are sent in this stub and the program keeps
			// running, whereas in a Unity player Quit also ends the application.
			foreach(GameObject go in Engine.objects.ToArray())
				foreach(Component c in go.components.ToArray())
					if(c is MonoBehaviour && !c.destroyed) Engine.Message((MonoBehaviour)c, "OnApplicationQuit");
		}
	}

	// Values live in memory, loaded lazily from <persistentDataPath>/playerprefs.txt and written back on each Set.
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		internal static void Reset(){ values = null; }

		static Dictionary<string, string> Values {
			get {
				if(values == null || loadedFrom != FilePath){
					values = new Dictionary<string, string>();
					loadedFrom = FilePath;
					if(File.Exists(loadedFrom))
						foreach(string line in File.ReadAllLines(loadedFrom)){
							int tab = line.IndexOf('\t');
							if(tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		/// <summary>
		/// The whole file is rewritten on every Set in this stub, whereas Unity keeps changes in
		/// memory until PlayerPrefs.Save is called or the application quits.
		/// </summary>
		static void Set(string key, string value){
			Values[key] = value;
			StringBuilder sb = new StringBuilder();
			foreach(KeyValuePair<string, string> kv in values)
				sb.Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(kv.Value)).Append('\n');
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(loadedFrom, sb.ToString());
		}

		public static int GetInt(string key, int defaultValue){
			string s;
			int v;
			return Values.TryGetValue(key, out s) && int.TryParse(s, out v) ? v : defaultValue;
		}
		public static string GetString(string key, string defaultValue){
			string s;
			return Values.TryGetValue(key, out s) ? s : defaultValue;
		}
		public static void SetInt(string key, int value){ Set(key, value.ToString()); }
		public static void SetString(string key, string value){ Set(key, value); }
	}

	// The request runs in the background from the constructor on; callers poll isDone each frame.
	public sealed class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient();
		internal static int inFlight;
		volatile bool done;
		volatile float loaded;
		string err;
		byte[] data = new byte[0];

		public WWW(string url){
			System.Threading.Interlocked.Increment(ref inFlight);
			Task.Run(async () => {
				try {
					if(url.StartsWith("file://")) data = File.ReadAllBytes(new Uri(url).LocalPath);
					else {
						using(HttpResponseMessage r = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
						using(Stream s = await r.Content.ReadAsStreamAsync()){
							long? length = r.Content.Headers.ContentLength;
							MemoryStream ms = new MemoryStream();
							byte[] buf = new byte[16384];
							int n;
							while((n = await s.ReadAsync(buf, 0, buf.Length)) > 0){
								ms.Write(buf, 0, n);
								if(length > 0) loaded = (float)ms.Length / length.Value;
							}
							data = ms.ToArray();
							if((int)r.StatusCode >= 400) err = (int)r.StatusCode + " " + r.ReasonPhrase;
						}
					}
				}
				catch(Exception e){ err = e.Message; }
				done = true;
				System.Threading.Interlocked.Decrement(ref inFlight);
			});
		}

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : Math.Min(loaded, 0.99f); } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return done ? new UTF8Encoding(false).GetString(data) : ""; } }

		public void LoadImageIntoTexture(Texture2D tex){ tex.LoadImage(bytes); }
		// Lets go of the downloaded data.
		public void Dispose(){ data = new byte[0]; }
	}

	public enum FullScreenMovieControlMode { CancelOnInput = 2 }
	public enum FullScreenMovieScalingMode { AspectFit = 1, AspectFill = 2 }

	public static class Handheld {
		// Playback would block until the movie ends; here it only logs the file.
		public static string lastMovie;

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode){
			lastMovie = path;
			Debug.Log("PlayFullScreenMovie: " + path);
			return true;
		}
	}

	public static class Debug {
		public static void Log(object message){ Console.Out.WriteLine(message); }
		public static void LogWarning(object message){ Console.Out.WriteLine("Warning: " + message); }
		public static void LogError(object message){ Console.Out.WriteLine("Error: " + message); }
		public static void LogException(Exception exception){ Console.Out.WriteLine("Exception: " + exception); }
		/// <summary>
		/// Does nothing in this stub, whereas Unity draws the ray as a line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir){}
	}
}
