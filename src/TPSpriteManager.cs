using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of FlashAnimationManager: the sprite atlas, 2D affine matrices {a, b, c, d, tx, ty}
/// (x' = a*x + c*y + tx, y' = b*x + d*y + ty), and the queue of sprites that refreshMesh builds
/// into a mesh.
/// </summary>
public class TPSpriteManager : MonoBehaviour
{
	// Atlas text: the first line holds the atlas texture's width and height, then one line a
	// sprite: name x y width height (pixels, y from the top of the texture).
	public TextAsset atlasData;

	public static TPSpriteManager curmanager;
	public int spritesAllocated;
	public int nbSpritesDrawn;
	public static int dbgNumMatrixMult;
	public static int dbgNumTransformsBy2DMatrix;

	private Dictionary<string, TPSpriteInfo> atlas = new Dictionary<string, TPSpriteInfo>();
	private Vector2 atlasSize = new Vector2(1, 1);
	private List<TPSpriteWithTrans> queue = new List<TPSpriteWithTrans>();
	// The two triangles of a quad, by its corner indices.
	private static readonly int[] quadTriangles = { 0, 1, 2, 0, 2, 3 };

	public class TPSpriteInfo
	{
		public float x, y, width, height;
	}

	public class TPSprite
	{
		public enum eSpriteType { sprite, subsequence, refpoint }
		public eSpriteType spriteType;
		public TPSpriteInfo info;
		public string infoName;
		public string instanceName;
		public string refPointType;
		public float alpha = 1;
		public Vector2 position;
		public Vector2 positionOrig;
		public float rotation;
		public Vector2 scale = new Vector2(1, 1);
		public Vector2 skew;
		public int z;
		public int framespan = 1;
		public FlashAnimationManager.FlashAnimationSequence subsequence;
		public float[] trans;
	}

	public class TPSpriteWithTrans
	{
		public TPSprite sprite;
		public float[] trans;
		public Transform masterTrans;
		public Color32 tint = new Color32(255, 255, 255, 255);
		public float masterAlpha;
	}

	public void refreshAtlasData()
	{
		atlas.Clear();
		if (atlasData == null)
		{
			return;
		}
		string[] lines = atlasData.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		string[] size = lines[0].Split(' ');
		atlasSize = new Vector2(float.Parse(size[0]), float.Parse(size[1]));
		for (int i = 1; i < lines.Length; i++)
		{
			string[] f = lines[i].Trim().Split(' ');
			TPSpriteInfo info = new TPSpriteInfo();
			info.x = float.Parse(f[1]);
			info.y = float.Parse(f[2]);
			info.width = float.Parse(f[3]);
			info.height = float.Parse(f[4]);
			atlas[makeNameValid(f[0])] = info;
		}
	}

	public TPSpriteInfo getSpriteInfo(string name)
	{
		TPSpriteInfo info;
		return name != null && atlas.TryGetValue(name, out info) ? info : null;
	}

	// Flash library paths and file extensions are dropped, so "gfx/blank.png" finds "blank".
	public string makeNameValid(string name)
	{
		name = name.Substring(name.LastIndexOf('/') + 1);
		int dot = name.LastIndexOf('.');
		return dot > 0 ? name.Substring(0, dot) : name;
	}

	public static float[] getIdentity()
	{
		return new float[] { 1, 0, 0, 1, 0, 0 };
	}

	// Rotation and skew are Flash degrees, clockwise; skew.y turns the x axis, skew.x the y axis.
	public static float[] createTransformMatrix(Vector2 position, float rotation, Vector2 scale, Vector2 skew)
	{
		float ax = -(rotation + skew.y) * Mathf.Deg2Rad;
		float ay = -(rotation + skew.x) * Mathf.Deg2Rad;
		return new float[] { scale.x * Mathf.Cos(ax), scale.x * Mathf.Sin(ax), -scale.y * Mathf.Sin(ay), scale.y * Mathf.Cos(ay), position.x, position.y };
	}

	// result = b after a: a point is taken through a first, then through b.
	public static void matrixMult(float[] result, float[] a, float[] b)
	{
		dbgNumMatrixMult++;
		float ra = b[0] * a[0] + b[2] * a[1];
		float rb = b[1] * a[0] + b[3] * a[1];
		float rc = b[0] * a[2] + b[2] * a[3];
		float rd = b[1] * a[2] + b[3] * a[3];
		float rx = b[0] * a[4] + b[2] * a[5] + b[4];
		float ry = b[1] * a[4] + b[3] * a[5] + b[5];
		result[0] = ra; result[1] = rb; result[2] = rc; result[3] = rd; result[4] = rx; result[5] = ry;
	}

	static Vector3 transformBy2DMatrix(float[] m, float x, float y)
	{
		dbgNumTransformsBy2DMatrix++;
		return new Vector3(m[0] * x + m[2] * y + m[4], m[1] * x + m[3] * y + m[5], 0);
	}

	public void calculateTransform(TPSprite s)
	{
		if (s.trans == null)
		{
			s.trans = createTransformMatrix(s.position, s.rotation, s.scale, s.skew);
		}
	}

	public void clearAllSprites()
	{
		queue.Clear();
	}

	public TPSpriteWithTrans putSpriteInList(TPSprite s, Transform masterTrans, float[] masterTrans2D)
	{
		calculateTransform(s);
		TPSpriteWithTrans st = new TPSpriteWithTrans();
		st.sprite = s;
		st.masterTrans = masterTrans;
		st.masterAlpha = s.alpha;
		st.trans = new float[6];
		if (masterTrans2D != null)
		{
			matrixMult(st.trans, s.trans, masterTrans2D);
		}
		else
		{
			Array.Copy(s.trans, st.trans, 6);
		}
		queue.Add(st);
		return st;
	}

	// A quad a queued sprite with atlas info, centred on the sprite's origin, in the target's
	// local space; a queued master transform places the sprite in the world first.
	public void refreshMesh(GameObject target, ref int spritesAllocated)
	{
		MeshFilter mf = target.GetComponent<MeshFilter>();
		if (mf == null)
		{
			return;
		}
		List<TPSpriteWithTrans> drawn = queue.FindAll(st => st.sprite.info != null);
		int n = drawn.Count;
		Mesh mesh = mf.sharedMesh;
		if (mesh == null)
		{
			mesh = new Mesh();
			mf.sharedMesh = mesh;
			spritesAllocated = 0;
		}
		Vector3[] verts = new Vector3[n * 4];
		Vector2[] uvs = new Vector2[n * 4];
		Color32[] cols = new Color32[n * 4];
		int[] tris = new int[n * 6];
		for (int i = 0; i < n; i++)
		{
			TPSpriteWithTrans st = drawn[i];
			TPSpriteInfo r = st.sprite.info;
			float hw = r.width / 2, hh = r.height / 2;
			float u0 = r.x / atlasSize.x, u1 = (r.x + r.width) / atlasSize.x;
			float v1 = 1 - r.y / atlasSize.y, v0 = 1 - (r.y + r.height) / atlasSize.y;
			Vector3[] quad = { transformBy2DMatrix(st.trans, -hw, -hh), transformBy2DMatrix(st.trans, -hw, hh), transformBy2DMatrix(st.trans, hw, hh), transformBy2DMatrix(st.trans, hw, -hh) };
			Vector2[] quv = { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) };
			Color32 c = new Color32(st.tint.r, st.tint.g, st.tint.b, (byte)Mathf.Clamp(st.masterAlpha * 255, 0, 255));
			for (int k = 0; k < 4; k++)
			{
				Vector3 v = quad[k];
				if (st.masterTrans != null)
				{
					v = target.transform.InverseTransformPoint(st.masterTrans.TransformPoint(v));
				}
				verts[i * 4 + k] = v;
				uvs[i * 4 + k] = quv[k];
				cols[i * 4 + k] = c;
			}
			for (int k = 0; k < 6; k++)
			{
				tris[i * 6 + k] = i * 4 + quadTriangles[k];
			}
		}
		if (spritesAllocated != n)
		{
			mesh.Clear();
		}
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.colors32 = cols;
		mesh.triangles = tris;
		mesh.RecalculateBounds();
		spritesAllocated = n;
		nbSpritesDrawn += n;
	}
}
