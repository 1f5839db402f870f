// Stand-in for UnityEngine: TextAsset, Resources (files in <program dir>/Resources), AudioClip and AudioSource; no sound is played.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {

	public class TextAsset : Object {
		byte[] data;
		public TextAsset(string text){ data = Encoding.UTF8.GetBytes(text); }
		public TextAsset(byte[] bytes){ data = bytes; }
		public byte[] bytes { get { return data; } }
		public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
	}

	public sealed class AudioClip : Object {}

	// Records what it is asked to play.
	public sealed class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, whereas in Unity it turns false when a non-looping clip
		/// ends.
		/// </summary>
		public void Play(){ isPlaying = clip != null; }
		/// <summary>
		/// Ignores the delay, which Unity waits out before playing.
		/// </summary>
		public void PlayDelayed(float delay){ Play(); }
		public void Stop(){ isPlaying = false; }

		internal override void CopyFrom(Component source){
			AudioSource a = (AudioSource)source;
			clip = a.clip;
			loop = a.loop;
		}
	}

	public static class Resources {
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path){
			Object o;
			if(!cache.TryGetValue(path, out o)){
				o = Read(path);
				cache[path] = o;
			}
			return o;
		}

		static Object Read(string path){
			string basePath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", path);
			foreach(string ext in new[]{ ".xml", ".txt", ".json", ".bytes", ".png", ".jpg", ".wav", ".ogg" }){
				string file = basePath + ext;
				if(!File.Exists(file)) continue;
				byte[] data = File.ReadAllBytes(file);
				Object o;
				if(ext == ".png" || ext == ".jpg"){
					Texture2D t = new Texture2D(0, 0);
					t.LoadImage(data);
					o = t;
				}
				else if(ext == ".wav" || ext == ".ogg") o = new AudioClip();
				else o = new TextAsset(data);
				o.name = System.IO.Path.GetFileName(path);
				return o;
			}
			return null;
		}
	}
}
