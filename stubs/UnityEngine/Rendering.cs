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

		public Mesh sharedMesh { get { return shared; } set { shared = value; } }
		public Mesh mesh { set { shared = value; } }

		internal override void CopyFrom(Component source){ shared = ((MeshFilter)source).shared; }
	}

	public sealed class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];
		Color32[] cols = new Color32[0];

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
		/// <summary>
		/// Every name gives a new shader in this stub, whereas Unity returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name){ return new Shader{ name = name }; }
	}

	public enum TextureFormat { PVRTC_RGBA4 = 33 }

	public class Texture : Object {}

	// Holds no pixels.
	public class Texture2D : Texture {
		public Texture2D(int width, int height){}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap){}

		// True for PNG or JPEG data.
		public bool LoadImage(byte[] data){
			// Only the first bytes are checked and the texture is left unchanged in this stub,
			// whereas Unity decodes the image, resizes the texture to fit it and returns false for
			// data it cannot decode.
			return data != null && data.Length >= 4 && ((data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') || (data[0] == 0xFF && data[1] == 0xD8));
		}
	}

	public sealed class TextMesh : Component {
		public string text { get; set; }

		internal override void CopyFrom(Component source){ text = ((TextMesh)source).text; }
	}
}
