// Plain stand-in for the game engine (UnityEngine), written for this project from what its scripts
// call: time, input, screen, levels, resources, preferences, logging, ray casts and the immediate
// GUI. Input is what the host sets for the next frame; the GUI records what it would draw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float time { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float timeScale = 1;

		internal static void Advance(float seconds)
		{
			deltaTime = seconds * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
		}

		internal static void Reset()
		{
			deltaTime = time = timeSinceLevelLoad = 0;
			timeScale = 1;
		}
	}

	public static class Input
	{
		public static Touch[] touches { get { return (Touch[])Engine.touches.Clone(); } }
		public static int touchCount { get { return Engine.touches.Length; } }

		public static Touch GetTouch(int index) { return Engine.touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
	}

	public static class Screen
	{
		public static int width = 800, height = 480;
	}

	public static class Application
	{
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }

		// At the end of the frame.
		public static void LoadLevel(string name) { Engine.pendingLevel = name; }
		public static void LoadLevel(int index) { Engine.pendingLevel = Engine.LevelName(index); }

		public static void Quit() { Engine.QuitRequested = true; }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// A prefab that the host registered, else a file under Resources beside the build: an image
		// as a Texture2D, any other file as a TextAsset.
		public static Object Load(string path, Type type)
		{
			GameObject prefab;
			if (Engine.prefabs.TryGetValue(path, out prefab)) return type.IsInstanceOfType(prefab) ? prefab : null;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (!Directory.Exists(Path.GetDirectoryName(file))) return null;
			foreach (string found in Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file) + ".*"))
			{
				string ext = Path.GetExtension(found).ToLowerInvariant();
				Object asset = ext == ".png" || ext == ".jpg" ? new Texture2D() : new TextAsset(File.ReadAllText(found));
				asset.name = Path.GetFileName(path);
				if (type.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}
	}

	// Kept in memory.
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	// There is no device: a vibration is logged.
	public static class Handheld
	{
		public static void Vibrate() { Debug.Log("Handheld.Vibrate"); }
	}

	public static class Physics
	{
		// The nearest enabled collider whose box (its transform's position and scale) the ray crosses.
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit { distance = float.MaxValue };
			foreach (GameObject go in Engine.scene.Where(g => g.activeInHierarchy))
			{
				Collider collider = go.collider;
				if (collider == null || !collider.enabled) continue;
				Vector3 min = go.transform.position - go.transform.localScale * 0.5f, max = min + go.transform.localScale;
				float near = 0, far = float.MaxValue;
				for (int axis = 0; axis < 3 && near <= far; axis++)
				{
					float o = ray.origin[axis], d = ray.direction[axis], lo = min[axis], hi = max[axis];
					if (Math.Abs(d) < 1e-7f) { if (o < lo || o > hi) far = -1; continue; }
					float t1 = (lo - o) / d, t2 = (hi - o) / d;
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near <= far && near < hit.distance)
					hit = new RaycastHit { transform = go.transform, distance = near, point = ray.origin + ray.direction * near };
			}
			return hit.transform != null;
		}
	}

	// Records what OnGUI draws this frame (Engine.Drawn); a button is pressed when the host clicked
	// inside it for this frame.
	public static class GUI
	{
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void Label(Rect position, string text, GUIStyle style) { Engine.Draw("Label", position, text); }

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Engine.Draw("Button", position, text);
			return Engine.click.HasValue && position.Contains(Engine.click.Value);
		}

		public static void DrawTexture(Rect position, Texture image) { Engine.Draw("Texture", position, image == null ? null : image.name); }

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image); }
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			double a = angle * Math.PI / 180;
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			Matrix4x4 turn = new Matrix4x4 { m00 = c, m01 = -s, m10 = s, m11 = c, m03 = pivot.x - c * pivot.x + s * pivot.y, m13 = pivot.y - s * pivot.x - c * pivot.y };
			GUI.matrix = turn * GUI.matrix;
		}
	}
}
