using System;
using System.Linq;
using UnityEngine;

// Builds in code the parts of a level's scene that the tests share, as the level's scene would.
static class Level
{
	public static RoadManager Roads { get { return GameObject.Find("_Roads").GetComponent<RoadManager>(); } }

	public static GameObject[] Meshes(GameObject tile, int material)
	{
		return tile.GetComponentsInChildren<Transform>().Select(t => t.gameObject)
			.Where(g => g.name.StartsWith("WorldElementMat_" + material + "_")).ToArray();
	}

	public static Vector3[] Vertices(GameObject tile, int material)
	{
		return Meshes(tile, material).SelectMany(g => g.GetComponent<MeshFilter>().sharedMesh.vertices).ToArray();
	}

	// The vehicles' prefabs, the player's car in the scene and the traffic on "_World".
	public static void Traffic(GameObject world, int vehicles, Vector3 player)
	{
		Scene.RegisterPrefabs();
		Scene.Car("Taxi", "Car", 1).transform.position = player;
		world.AddComponent<MissionControl>();
		world.AddComponent<TileGenerator>().VehicleCount = vehicles;
	}

	// A fresh engine with these options set.
	public static void Prefs(params (string key, int value)[] prefs)
	{
		Engine.Reset();
		foreach (var (key, value) in prefs) PlayerPrefs.SetInt(key, value);
	}

	// A mission's scene: "_World" with MissionControl and two checkpoints, the camera, the car
	// collection, the start location and the player car's prefab.
	public static MissionControl Mission(Action<MissionControl> setup)
	{
		Scene.RegisterPrefabs();
		GameObject camera = new GameObject("Camera Main") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		new GameObject("CarCollection").AddComponent<StartGame>().cars = new GameObject[1];
		new GameObject("_StartLocation").transform.position = new Vector3(10, 0, 20);
		MissionControl mission = new GameObject("_World").AddComponent<MissionControl>();
		mission.Checkpoints = new[] { new GameObject("Checkpoint1"), new GameObject("Checkpoint2") };
		for (int i = 0; i < 2; i++)
		{
			mission.Checkpoints[i].AddComponent<Renderer>();
			mission.Checkpoints[i].transform.position = new Vector3(0, 0, 200 * (i + 1));
		}
		if (setup != null) setup(mission);
		return mission;
	}

	// What the last frame's OnGUI drew, one text a line.
	public static string Shown { get { return string.Join("\n", Engine.Drawn.Select(d => d.Text)); } }
}
