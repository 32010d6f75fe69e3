/*
 * The example: does the engine's part for one level, and no more. It registers the prefabs and the
 * level, loads it, and runs frames: it drives the player's car along the road (no script here holds
 * the driving), delivers the trigger entries and collisions as the car passes the pickups and the
 * finish, and once the level is completed clicks the menu's Quit. It prints what the level shows.
 * The scripts' Debug.Log lines are left out of the print; their errors still show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
	const float Speed = 15;   // m/s, the player's driving

	static TextWriter report;

	static void Main()
	{
		// The report writes through this saved writer, because everything written through
		// Console.Out after the next line is discarded.
		report = Console.Out;
		Console.SetOut(TextWriter.Null);
		Scene.RegisterPrefabs();
		Engine.RegisterLevel(Scene.LevelName, Scene.Build);
		PlayerPrefs.SetInt("LastMission", 1);   // as the game's menu would
		PlayerPrefs.SetInt("LastLevel", 1);
		Engine.LoadLevel(Scene.LevelName);
		Engine.Frame();

		MissionControl mission = GameObject.Find("_World").GetComponent<MissionControl>();
		RoadManager roads = GameObject.Find("_Roads").GetComponent<RoadManager>();
		TileGenerator traffic = GameObject.Find("_World").GetComponent<TileGenerator>();
		PrintWorld(roads);

		GameObject taxi = GameObject.Find("Taxi"), colliderBase = GameObject.Find("Collider Base");
		// Skip(1) leaves out the first car in the generator's list, so only the rest are tracked
		// as traffic.
		List<GameObject> cars = traffic.Cars.Skip(1).ToList();
		// The cars' last positions and the distances they have covered are summed frame by frame
		// in the loop below, giving each car's total path length.
		Vector3[] last = cars.Select(c => c.transform.position).ToArray();
		float[] driven = new float[cars.Count];
		report.WriteLine("Traffic: " + cars.Count + " cars");
		foreach (GameObject car in cars) report.WriteLine("  " + car.name + " starts at " + car.transform.position);

		// Starts on the road segment whose start point lies nearest the start location, checked
		// over every segment index.
		int segment = Enumerable.Range(0, roads.PointsFrom.Count).OrderBy(i => Vector3.Distance(roads.PointsFrom[i], Scene.StartLocation)).First();
		List<GameObject> pickups = GameObject.FindGameObjectsWithTag("Untagged").Where(g => g.name == "Coin" || g.name == "Box").ToList();
		GameObject finish = GameObject.Find("Finish");
		int frame = 1, gold = 0;
		bool inFinish = false;
		report.WriteLine();
		report.WriteLine("Driving:");
		// Runs until the mission status leaves 0 or 150 seconds pass at 60 frames per second, that
		// is 9000 frames.
		while (mission.MissionStatus == 0 && frame < 60 * 150)
		{
			// Speed / 60 moves the car 0.25 m per frame.
			segment = Drive(taxi.transform, roads, segment, Speed / 60);
			// The ToArray copy lets pickups be removed from the list inside this loop; a pickup is
			// reached within 2 m of the car.
			foreach (GameObject pickup in pickups.Where(p => p != null && Vector3.Distance(p.transform.position, taxi.transform.position) < 2).ToArray())
			{
				// Coins get a trigger entry from the collider base, while boxes get a collision
				// whose relative velocity is the driving speed along x.
				if (pickup.name == "Coin") pickup.SendMessage("OnTriggerEnter", colliderBase.collider);
				else pickup.SendMessage("OnCollisionEnter", new Collision { gameObject = colliderBase, relativeVelocity = new Vector3(Speed, 0, 0) });
				pickups.Remove(pickup);
			}
			// The finish gets its trigger entry only on the frame the car comes within 2 m, not on
			// every frame it stays there.
			bool inside = Vector3.Distance(finish.transform.position, taxi.transform.position) < 2;
			if (inside && !inFinish) finish.SendMessage("OnTriggerEnter", colliderBase.collider);
			inFinish = inside;
			Engine.Frame();
			frame++;
			for (int c = 0; c < cars.Count; c++)
			{
				driven[c] += Vector3.Distance(last[c], cars[c].transform.position);
				last[c] = cars[c].transform.position;
			}
			// A line is printed only when the mission's value changes, so each pickup shows once.
			if (mission.MissionCurrentValue != gold)
			{
				gold = mission.MissionCurrentValue;
				report.WriteLine("  " + (frame / 60f).ToString("0.0") + " s at " + taxi.transform.position + ": gold " + gold);
			}
			// The screen is printed at 1 s and then every 10 s (600 frames).
			if (frame == 60 || frame % 600 == 0) PrintScreen((frame / 60) + " s");
		}

		report.WriteLine();
		report.WriteLine("Traffic after " + (frame / 60f).ToString("0.0") + " s:");
		for (int c = 0; c < cars.Count; c++)
			report.WriteLine("  " + cars[c].name + " drove " + driven[c].ToString("0") + " m, now at " + cars[c].transform.position);
		report.WriteLine();
		report.WriteLine("Mission status: " + mission.MissionStatus + " (1: completed), gold " + mission.MissionCurrentValue + ", health " + mission.Health.ToString("0"));
		// One more frame after the loop, so the screen drawn after the mission's end can be
		// printed.
		Engine.Frame();
		PrintScreen("the menu");

		Engine.ClickButton("Quit");
		// Waits at most 30 frames for the click to request quitting; the screen is printed on the
		// second of them.
		for (int n = 0; n < 30 && !Engine.QuitRequested; n++)
		{
			Engine.Frame();
			if (n == 1) PrintScreen("after Quit");
		}
		report.WriteLine("Quit: " + Engine.QuitRequested);
		report.WriteLine();
		report.WriteLine("Saved results:");
		// -1 as the default shows a key that was never saved.
		foreach (string key in new[] { "Mission01Level01Tries", "Mission01Level01Gold", "Mission01Level01Time", "Mission01Level01Health", "Mission01Level01Points", "Mission01" })
			report.WriteLine("  " + key + " = " + PlayerPrefs.GetInt(key, -1));
		report.WriteLine("  AllLevels1 = " + PlayerPrefs.GetFloat("AllLevels1", -1));
	}

	// Moves the car that far along the road's links; returns the segment it is on.
	static int Drive(Transform car, RoadManager roads, int segment, float step)
	{
		// A step can carry over segment ends: with 0.25 m to go and 0.1 m left to the end point,
		// the car snaps there and moves 0.15 m along the next segment.
		while (step > 0)
		{
			Vector3 to = roads.PointsTo[segment] - car.position;
			if (to.magnitude > step)
			{
				car.position += to.normalized * step;
				// The car faces its travel direction: Atan2(x, z) in degrees, so moving along +x
				// gives 90.
				car.rotation = Quaternion.Euler(0, Mathf.Atan2(to.x, to.z) * 180 / Mathf.PI, 0);
				return segment;
			}
			car.position = roads.PointsTo[segment];
			step -= to.magnitude;
			// Successors are stored four per segment; the car always takes the first.
			segment = roads.NextPointIndex[segment * 4];
		}
		return segment;
	}

	static void PrintWorld(RoadManager roads)
	{
		report.WriteLine("World:");
		// Only transforms whose names start with "Tile" are listed, which skips the world itself.
		foreach (Transform tile in GameObject.Find("_World").GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Tile")))
		{
			report.WriteLine("  " + tile.name + " at " + tile.position + ", turned " + tile.eulerAngles.y + ":");
			foreach (MeshFilter mesh in tile.GetComponentsInChildren<MeshFilter>())
				report.WriteLine("    " + mesh.name + ": " + mesh.sharedMesh.triangles.Length / 3 + " triangles" + (mesh.renderer.enabled ? "" : ", hidden"));
		}
		report.WriteLine("Road links (segment -> next):");
		IEnumerable<string> links = Enumerable.Range(0, roads.PointsFrom.Count)
			.Select(i => i + "->" + string.Join("/", Enumerable.Range(0, roads.NextPointCount[i]).Select(k => roads.NextPointIndex[i * 4 + k])));
		// Links are printed twelve to a line, grouped by index / 12.
		foreach (var line in links.Select((link, i) => (link, i)).GroupBy(x => x.i / 12))
			report.WriteLine("  " + string.Join(" ", line.Select(x => x.link)));
		report.WriteLine();
	}

	static void PrintScreen(string when)
	{
		report.WriteLine("  Screen, " + when + ":");
		// Drawn items without text are skipped.
		foreach (Drawn drawn in Engine.Drawn.Where(d => !string.IsNullOrEmpty(d.Text)))
			report.WriteLine("    " + drawn.Kind + ": " + drawn.Text.Replace("\n", " / "));
	}
}
