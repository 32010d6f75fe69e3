using System;
using System.Linq;
using UnityEngine;

// Builds in code the parts of a level's scene that the tests share, as the level's scene would.
static class Level
{
	// A ring road of six tiles: four corners (Cell0001), each turned, and two straights (Cell0002).
	public static readonly (string cell, float x, float z, float turn)[] Ring =
	{
		("1;a", 600, 100, 0), ("2;a", 600, 200, 0), ("1;a", 600, 300, 90),
		("1;a", 700, 300, 180), ("2;a", 700, 200, 180), ("1;a", 700, 100, 270)
	};

	// "_World" with a WorldConstructor and the tiles under it, and "_Roads" with a RoadManager.
	public static GameObject World(int generationMode, params (string cell, float x, float z, float turn)[] tiles)
	{
		GameObject world = new GameObject("_World");
		world.AddComponent<WorldConstructor>().GenerationMode = generationMode;
		foreach (var t in tiles)
		{
			GameObject tile = new GameObject("Tile (" + t.cell + ")");
			tile.transform.position = new Vector3(t.x, 0, t.z);
			tile.transform.eulerAngles = new Vector3(0, t.turn, 0);
			tile.transform.parent = world.transform;
		}
		new GameObject("_Roads").AddComponent<RoadManager>();
		return world;
	}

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

	// The ten vehicles that TileGenerator loads, as prefabs, and the player's car in the scene.
	public static void Traffic(GameObject world, int vehicles, Vector3 player)
	{
		foreach (string name in new[] { "VehicleCopCar", "VehicleCoupe", "VehicleIceCreamTruck", "VehicleJunkCar_B", "VehiclePickupTruck",
			"VehicleSaloon", "VehicleSUV", "VehicleTaxi", "VehicleSchoolBus", "VehicleCamper" })
			Engine.RegisterPrefab("Vehicles/" + name, () => Car(name, "GameController", 0));
		Car("Taxi", "Car", 1).transform.position = player;
		world.AddComponent<MissionControl>();
		world.AddComponent<TileGenerator>().VehicleCount = vehicles;
	}

	public static GameObject Car(string name, string tag, int isPlayer)
	{
		GameObject car = new GameObject(name) { tag = tag };
		car.AddComponent<Collider>();
		car.AddComponent<Renderer>();
		VehicleTrigger data = car.AddComponent<VehicleTrigger>();
		data.IsPlayer = isPlayer;
		data.MaxSpeed = 30;
		data.VehicleLength = 4;
		data.HalfLength = 2;
		data.Mass = 1200;
		for (int i = 0; i < 4; i++)
		{
			GameObject wheel = new GameObject("Wheel");
			wheel.AddComponent<Renderer>().enabled = false;
			wheel.transform.parent = car.transform;
			data.Wheels.Add(wheel);
		}
		return car;
	}

	// A mission's scene: "_World" with MissionControl and two checkpoints, the camera, the car
	// collection, the start location and the player car's prefab.
	public static MissionControl Mission(Action<MissionControl> setup)
	{
		Engine.RegisterPrefab("Prefabs/Ixdevex", () => new GameObject("Ixdevex"));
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
