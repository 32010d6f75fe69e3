/*
 * The example level's scene, built in code as the level's scene file would be, with the scripts and
 * the inspector values that the scripts expect, and the prefabs that they load.
 */
using UnityEngine;

public static class Scene
{
	public const string LevelName = "Game01_Level01";

	// A ring road of six tiles: four corners (Cell0001), each turned, and two straights (Cell0002).
	public static readonly (string cell, float x, float z, float turn)[] Ring =
	{
		("1;a", 600, 100, 0), ("2;a", 600, 200, 0), ("1;a", 600, 300, 90),
		("1;a", 700, 300, 180), ("2;a", 700, 200, 180), ("1;a", 700, 100, 270)
	};

	public static readonly string[] Vehicles =
	{
		"VehicleCopCar", "VehicleCoupe", "VehicleIceCreamTruck", "VehicleJunkCar_B", "VehiclePickupTruck",
		"VehicleSaloon", "VehicleSUV", "VehicleTaxi", "VehicleSchoolBus", "VehicleCamper"
	};

	// On the ring's outer lane, heading west.
	public static readonly Vector3 StartLocation = new Vector3(650, 0, 95);
	public static readonly Vector3[] Coins = { new Vector3(595, 0, 130), new Vector3(595, 0, 200) };
	public static readonly Vector3[] Boxes = { new Vector3(610, 0, 305), new Vector3(705, 0, 260) };
	public static readonly Vector3 Finish = new Vector3(705, 0, 120);

	public static void RegisterPrefabs()
	{
		Engine.RegisterPrefab("Prefabs/Ixdevex", () =>
		{
			GameObject body = new GameObject("Ixdevex");
			body.AddComponent<Renderer>();
			return body;
		});
		foreach (string name in Vehicles)
			Engine.RegisterPrefab("Vehicles/" + name, () => Car(name, "GameController", 0));
	}

	// A car with a collider, a renderer, four hidden wheels and its VehicleTrigger.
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

	// The level: collect the two coins and the two boxes, then drive to the finish.
	public static void Build()
	{
		GameObject world = World(0, Ring);
		MissionControl mission = world.AddComponent<MissionControl>();
		mission.MissionDescription = "Collect the 2 coins and the 2 boxes, then drive to the finish";
		mission.MissionRequiredValue = 4;
		mission.RequiresArrivalAtFinishPoint = 1;
		mission.TimeLimit = 120;
		mission.IsHealthUsed = true;
		world.AddComponent<TileGenerator>().VehicleCount = 6;

		new GameObject("CarCollection").AddComponent<StartGame>().cars = new GameObject[1];
		new GameObject("_StartLocation").transform.position = StartLocation;

		GameObject player = Car("Taxi", "Car", 1);
		player.transform.position = StartLocation;
		player.AddComponent<ObjectToMissionControl>();
		player.AddComponent<PlayerDamage>();
		GameObject colliderBase = new GameObject("Collider Base") { tag = "Player" };
		colliderBase.AddComponent<Collider>();
		colliderBase.transform.parent = player.transform;

		GameObject camera = new GameObject("Camera Main") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		Transform[] views = { new GameObject("ChaseView").transform, new GameObject("BonnetView").transform };
		foreach (Transform view in views) view.parent = player.transform;
		views[0].localPosition = new Vector3(0, 3, -8);
		views[1].localPosition = new Vector3(0, 1.5f, 1);
		camera.AddComponent<CarCamerasController>().Views = views;
		camera.transform.parent = views[0];
		camera.transform.localPosition = Vector3.zero;

		foreach (Vector3 at in Coins) Place<Coin>("Coin", at);
		foreach (Vector3 at in Boxes) Place<BeverageBox>("Box", at);
		Place<AreaEnter>("Finish", Finish);
	}

	static void Place<T>(string name, Vector3 at) where T : Component
	{
		GameObject thing = new GameObject(name);
		thing.transform.position = at;
		thing.AddComponent<Collider>();
		thing.AddComponent<Renderer>();
		thing.AddComponent<T>();
	}
}
