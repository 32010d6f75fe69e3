// Plain stand-in for the game engine (UnityEngine), written for this project from what its scripts
// call: the engine's components and assets. Renderers, meshes and cameras hold their values and
// draw nothing; colliders and rigidbodies hold theirs and simulate nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;

		public Material material
		{
			// Unlike Unity, which gives a renderer its own copy of the shared material, this stub
			// returns the shared material itself and creates one only when none is set.
			get { return sharedMaterial ?? (sharedMaterial = new Material()); }
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class Rigidbody : Component
	{
		public float mass = 1, drag;
		public bool isKinematic, useGravity = true;
		public Vector3 velocity;

		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;

		/// <summary>
		/// mesh and sharedMesh are one field here; Unity copies the shared mesh on the first read
		/// of mesh.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
		}

		/// <summary>
		/// These do nothing in this stub; Unity recalculates normals and bounds.
		/// </summary>
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
		public void Optimize() { }
	}

	public class Material : Object
	{
		public Color color = Color.white;
	}

	public class Camera : Behaviour
	{
		public float farClipPlane = 1000;
		public float fieldOfView = 60;

		// The camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
					if (go.camera != null) return go.camera;
				return null;
			}
		}

		// From the camera through a screen point (pixels, from the lower left).
		public Ray ScreenPointToRay(Vector3 point)
		{
			float h = (float)Math.Tan(fieldOfView * Math.PI / 360);
			Vector3 view = new Vector3((point.x / Screen.width * 2 - 1) * h * Screen.width / Screen.height, (point.y / Screen.height * 2 - 1) * h, 1);
			return new Ray(transform.position, transform.rotation * view);
		}
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Rect pixelInset;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		public bool HitTest(Vector3 screenPosition) { return pixelInset.Contains(screenPosition); }
	}

	public class Terrain : Behaviour
	{
		public TerrainData terrainData;
	}

	public class TerrainData : Object
	{
		public int heightmapResolution = 33;
		public Vector3 size = new Vector3(1000, 600, 1000);

		public int heightmapWidth { get { return heightmapResolution; } }
		public int heightmapHeight { get { return heightmapResolution; } }
		public Vector3 heightmapScale { get { return new Vector3(size.x / (heightmapResolution - 1), size.y, size.z / (heightmapResolution - 1)); } }
	}

	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }

		public string text { get; private set; }
	}

	public class AudioClip : Object { }

	// No sound is played.
	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Plays nothing, unlike Unity.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class Font : Object { }

	public class GUIStyle
	{
		public Font font;
	}

	public class GUISkin : Object { }
}
