// Stand-in for UnityEngine: renderers, meshes, materials and textures; they hold data only, nothing is drawn.
namespace UnityEngine {

	public class Renderer : Component {
		Material shared;
		bool owned;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get { return shared; } set { shared = value; owned = false; } }
		public Material material {
			get {
				if(shared != null && !owned){
					shared = new Material(shared){ name = shared.name + " (Instance)" };
					owned = true;
				}
				return shared;
			}
			set { shared = value; owned = true; }
		}

		internal override void CopyFrom(Component source){
			Renderer r = (Renderer)source;
			enabled = r.enabled;
			shared = r.shared;
		}
	}

	public class MeshRenderer : Renderer {}

	public sealed class MeshFilter : Component {
		Mesh shared;
		bool owned;

		public Mesh sharedMesh { get { return shared; } set { shared = value; owned = false; } }
		public Mesh mesh {
			get {
				if(shared == null) shared = new Mesh();
				else if(!owned) shared = new Mesh(shared);
				owned = true;
				return shared;
			}
			set { shared = value; owned = value != null; }
		}

		internal override void CopyFrom(Component source){ shared = ((MeshFilter)source).shared; }
	}

	public sealed class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];
		Color32[] cols = new Color32[0];

		public Mesh(){}
		internal Mesh(Mesh m){
			name = m.name;
			verts = m.verts; uvs = m.uvs; tris = m.tris; cols = m.cols;
			bounds = m.bounds;
		}

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])cols.Clone(); } set { cols = (Color32[])value.Clone(); } }
		public Bounds bounds { get; set; }

		public void Clear(){
			verts = new Vector3[0]; uvs = new Vector2[0]; tris = new int[0]; cols = new Color32[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds(){
			if(verts.Length == 0){ bounds = new Bounds(); return; }
			Bounds b = new Bounds(verts[0], Vector3.zero);
			foreach(Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class Material : Object {
		System.Collections.Generic.Dictionary<string, Texture> textures = new System.Collections.Generic.Dictionary<string, Texture>();

		public Material(Shader shader){}
		public Material(Material source){
			name = source.name;
			textures = new System.Collections.Generic.Dictionary<string, Texture>(source.textures);
			renderQueue = source.renderQueue;
		}

		public int renderQueue { get; set; } = 2000;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetTexture(string propertyName, Texture value){ textures[propertyName] = value; }
		public Texture GetTexture(string propertyName){ Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
	}

	public sealed class Shader : Object {
		public static Shader Find(string name){ return new Shader{ name = name }; }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33 }

	public class Texture : Object {
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture {
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) {}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap){
			this.width = width;
			this.height = height;
			this.format = format;
		}

		// Reads the size from a PNG or JPEG header; pixels are not kept.
		public bool LoadImage(byte[] data){
			int w, h;
			if(data == null) return false;
			if(data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'){
				w = Int(data, 16, 4);
				h = Int(data, 20, 4);
				format = TextureFormat.ARGB32;
			}
			else if(data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8){
				int i = 2;
				for(;;){
					if(i + 9 > data.Length || data[i] != 0xFF) return false;
					byte m = data[i + 1];
					if(m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) break;
					i += 2 + Int(data, i + 2, 2);
				}
				h = Int(data, i + 5, 2);
				w = Int(data, i + 7, 2);
				format = TextureFormat.RGB24;
			}
			else return false;
			width = w;
			height = h;
			return true;
		}
		static int Int(byte[] d, int at, int n){
			int v = 0;
			for(int i = 0; i < n; i++) v = (v << 8) | d[at + i];
			return v;
		}
	}

	public sealed class TextMesh : Component {
		public string text { get; set; }

		internal override void CopyFrom(Component source){ text = ((TextMesh)source).text; }
	}
}
