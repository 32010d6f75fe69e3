/*
 * Checks world building from tile lists of cell spec, x, z and turn, along with the road network
 * it produces. Build resets the engine and the static WorldCreated flag, then builds through
 * Scene.World with a generation mode and runs one frame. Tile picks the nth descendant named
 * "Tile" in hierarchy order. Further tests drive MaterialBuffer and RoadManager directly on
 * hand-made input.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
	static GameObject Build(int generationMode, params (string cell, float x, float z, float turn)[] tiles)
	{
		Engine.Reset();
		// WorldCreated is static and outlives a test, so without this reset the later true check
		// could pass on an earlier build.
		MissionControl.WorldCreated = false;
		GameObject world = Scene.World(generationMode, tiles);
		Engine.Frame();
		return world;
	}

	/// <summary>
	/// GetComponentsInChildren also returns the root, which the "Tile" name filter drops unless the
	/// root is named that way.
	/// </summary>
	static GameObject Tile(GameObject world, int index) { return world.transform.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Tile")).ElementAt(index).gameObject; }

	[Fact]
	public void WorldBuildLaysEachTilesCellOverItAsStaticMeshObjects()
	{
		var tiles = Scene.Ring.ToArray();
		tiles[0].x = 604;   // off the grid
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Under a culture with a decimal comma, cell parsing must still read numbers the same way.
		// The finally block restores the culture so other tests are unaffected.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a decimal comma
		GameObject world;
		try { world = Build(0, tiles); }
		finally { CultureInfo.CurrentCulture = culture; }

		Assert.True(MissionControl.WorldCreated);
		// The off-grid x of 604 must come back as 600.
		Assert.Equal(new Vector3(600, 0, 100), Tile(world, 0).transform.position);
		for (int i = 0; i < 6; i++)
		{
			GameObject tile = Tile(world, i);
			// Materials 4 and 14 must each merge into a single static mesh of 8 triangles whose
			// collider uses that same mesh.
			foreach (int material in new[] { 4, 14 })
			{
				GameObject mesh = Assert.Single(Level.Meshes(tile, material));
				Assert.True(mesh.isStatic);
				Assert.Equal(8, mesh.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3);
				Assert.Equal(mesh.GetComponent<MeshFilter>().sharedMesh, mesh.GetComponent<MeshCollider>().sharedMesh);
			}
			Assert.All(Level.Vertices(tile, 4).Concat(Level.Vertices(tile, 14)), v =>
				Assert.True(Math.Abs(v.x - tile.transform.position.x) <= 50.01f && Math.Abs(v.z - tile.transform.position.z) <= 50.01f));
		}
	}

	[Fact]
	public void RoadNetworkLinksEverySegmentToTheOneStartingWhereItEnds()
	{
		Build(0, Scene.Ring);
		RoadManager roads = Level.Roads;

		// The ring gives 48 segments, each with exactly one next link.
		Assert.Equal(48, roads.PointsFrom.Count);
		for (int i = 0; i < 48; i++)
		{
			Assert.Equal(1, roads.NextPointCount[i]);
			Assert.True(Vector3.Distance(roads.PointsTo[i], roads.PointsFrom[roads.NextPointIndex[i * 4]]) < 0.5f);
		}
		// Each lane is one closed loop of 24 segments around the ring.
		int at = 0;
		for (int step = 1; step <= 24; step++)
		{
			at = roads.NextPointIndex[at * 4];
			// Comparing the two booleans makes segment 0 recur at step 24 and at no earlier step.
			Assert.Equal(step == 24, at == 0);
		}
	}

	[Fact]
	public void RoadDriverStepsToTheNextLinkedPointEachFrame()
	{
		Build(0, Scene.Ring);
		GameObject driver = new GameObject("Driver");
		driver.AddComponent<RoadDriver>();
		RoadManager roads = Level.Roads;
		Engine.Frame();
		// IndexOf compares exactly, so after one frame the driver must sit on a road point and not
		// merely near one.
		int at = roads.PointsFrom.IndexOf(driver.transform.position);
		Assert.True(at >= 0);

		for (int frame = 0; frame < 30; frame++)
		{
			Engine.Frame();
			at = roads.NextPointIndex[at * 4];
			Assert.Equal(roads.PointsFrom[at], driver.transform.position);
		}
	}

	[Theory]
	[InlineData(90)]
	[InlineData(180)]
	[InlineData(270)]
	[InlineData(89.999f)]
	public void TurnedTileLaysItsCellTurnedAboutItsCentre(float turn)
	{
		Vector3[] plain = Level.Vertices(Tile(Build(0, ("1;a", 0, 0, 0)), 0), 14);
		Vector3[] plainRoads = Level.Roads.PointsFrom.ToArray();
		GameObject turned = Tile(Build(0, ("1;a", 0, 0, turn)), 0);

		// The turn is rounded, so 89.999 must produce the same result as 90. Because the tile is
		// at the origin, turning about the world origin is the same as turning about its centre.
		Quaternion q = Quaternion.Euler(0, MathF.Round(turn), 0);
		Assert.Equal(plain.Select(v => q * v), Level.Vertices(turned, 14));
		Assert.Equal(plainRoads.Select(v => q * v), Level.Roads.PointsFrom);
	}

	[Fact]
	public void CellWithMoreRoadPointsThanPolysLaysAllItsRoadPoints()
	{
		// Writes a cell with one poly line and two roadpoint lines into the output's
		// Resources/Cells, so road points outnumber polys. Both road starts must still appear, at
		// x -50 and x 50.
		File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Cells", "Cell9001.txt"),
			"poly;14;0;0;0;0;0;1;1;0;1;1;0;0;0;0;0;1;1;1;1;0\nroadpoint;0;0.5;0;0;0.5;0;1\nroadpoint;0;0.5;0;1;0.5;0;0\n");
		Build(0, ("9001;a", 0, 0, 0));
		Assert.Equal(new[] { new Vector3(-50, 0, 0), new Vector3(50, 0, 0) }, Level.Roads.PointsFrom);
	}

	[Fact]
	public void RandomTileTakesACellFromItsRangeAndShortOneIsSkipped()
	{
		// The spec "rand;a;1;2" has a cell range and must lay 24 material 14 vertices, while
		// "rand;a" has no range and must lay no mesh.
		GameObject world = Build(0, ("rand;a;1;2", 0, 0, 0), ("rand;a", 100, 0, 0));
		Vector3[] first = Level.Vertices(Tile(world, 0), 14);
		Assert.Equal(24, first.Length);
		Assert.Empty(Tile(world, 1).GetComponentsInChildren<MeshFilter>());

		// The pick is seeded by the tile's place, so the same level builds the same way.
		Assert.Equal(first, Level.Vertices(Tile(Build(0, ("rand;a;1;2", 0, 0, 0)), 0), 14));
	}

	[Fact]
	public void GenerationModeShapesTheTilesByTheirWorldPosition()
	{
		Vector3[] flat = Level.Vertices(Tile(Build(0, ("2;a", 200, 0, 0)), 0), 14);
		Vector3[] shaped = Level.Vertices(Tile(Build(1, ("2;a", 200, 0, 0)), 0), 14);

		// Mode 1 shifts each vertex by its world x. For example, x = 200 gives y + 5·sin(4) ≈
		// -3.78 and z + 25·sin(1.8) ≈ +24.35.
		Assert.Equal(flat.Select(v => new Vector3(v.x, v.y + 5 * Mathf.Sin(v.x * 0.02f), v.z + 25 * Mathf.Sin(v.x * 0.009f))), shaped);
		Assert.Contains(shaped, v => Math.Abs(v.y) > 1);
	}

	[Fact]
	public void MaterialBufferHidesMaterialTwoAndGivesACollisionMeshOnlyWhenAsked()
	{
		Engine.Reset();
		GameObject tile = new GameObject("Tile");
		// Each pair is a material and a collider flag. Material 2 must be hidden, a flag of 0
		// leaves the MeshCollider with no mesh, and material 6 produces no mesh object at all.
		foreach (var (material, collider) in new[] { (2, 1), (5, 0), (6, 1), (14, 1) })
		{
			MaterialBuffer buffer = new MaterialBuffer(material, collider, 0, "Materials/none");
			buffer.vectorlist.AddRange(new[] { Vector3.zero, Vector3.forward, Vector3.one, Vector3.one });
			buffer.uvlist.AddRange(new[] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero });
			buffer.Finalize(tile, Vector3.zero);
		}

		Assert.False(Assert.Single(Level.Meshes(tile, 2)).renderer.enabled);
		Assert.Null(Assert.Single(Level.Meshes(tile, 5)).GetComponent<MeshCollider>().sharedMesh);
		Assert.Empty(Level.Meshes(tile, 6));
		GameObject road = Assert.Single(Level.Meshes(tile, 14));
		Assert.True(road.renderer.enabled);
		// Four vertices went in, including Vector3.one twice, and the collision mesh has three.
		Assert.Equal(3, road.GetComponent<MeshCollider>().sharedMesh.vertices.Length);
	}

	[Fact]
	public void RoadManagerLinksAJunctionToBothBranchesAndLogsADeadEnd()
	{
		Engine.Reset();
		RoadManager roads = new GameObject("_Roads").AddComponent<RoadManager>();
		Vector3 a = Vector3.zero, b = new Vector3(10, 0, 0), c = new Vector3(20, 0, 5), d = new Vector3(20, 0, -5);
		// b is a junction feeding both c and d, and d's segment ends where no segment starts.
		foreach (var (from, to) in new[] { (a, b), (b, c), (b, d), (c, a), (d, new Vector3(0, 0, 50)) })
		{
			roads.PointsFrom.Add(from);
			roads.PointsTo.Add(to);
		}
		StringWriter errors = new StringWriter();
		TextWriter console = Console.Error;
		// Console.Error is redirected to capture the dead-end log and restored in finally.
		Console.SetError(errors);
		try { roads.StartManager(); }
		finally { Console.SetError(console); }

		Assert.Equal(2, roads.NextPointCount[0]);
		Assert.Equal(new[] { 1, 2 }, roads.NextPointIndex.Take(2));
		Assert.Equal(new[] { 1, 1, 1, 0 }, roads.NextPointCount.Skip(1));
		// Index 16 is slot 0 of segment 4, and it holds -1 for the dead end.
		Assert.Equal(-1, roads.NextPointIndex[16]);
		Assert.Contains("4 - cannot find next point", errors.ToString());
	}
}
