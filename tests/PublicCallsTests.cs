using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PublicCallsTests
{
	[Fact]
	public void FlattenWritesTheTerrainHeightsUnderATriangleOnly()
	{
		Engine.Reset();
		Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();
		terrain.transform.position = new Vector3(100, 0, 100);
		terrain.terrainData = new TerrainData { heightmapResolution = 33, size = new Vector3(64, 600, 64) };
		float[,] heights = new float[33, 33];
		for (int z = 0; z < 33; z++)
			for (int x = 0; x < 33; x++)
				heights[z, x] = 0.5f;

		// The triangle spans x 10 to 40 and z 10 to 20 in the terrain, 10.45 m high; cells are 2 m.
		new PolySimple(0, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, 0, 0, 0, 0, 0)
			.Flatten(new Vector3(110, 10.45f, 110), new Vector3(140, 10.45f, 110), new Vector3(110, 10.45f, 120), terrain, heights);

		Assert.Equal(10f / 600, heights[6, 15], 4);   // row z 6, column x 15: inside
		Assert.Equal(10f / 600, heights[9, 6], 4);
		Assert.Equal(0.5f, heights[15, 6]);            // beyond the triangle's z
		Assert.Equal(0.5f, heights[9, 18]);            // beyond its slanted edge
		Assert.Equal(0.5f, heights[3, 10]);
	}

	[Fact]
	public void CubicEvaluatesItsPolynomial()
	{
		Assert.Equal(49f, new Cubic(1, 2, 3, 4).eval(2));
		Assert.Equal(1f, new Cubic(1, 2, 3, 4).eval(0));
	}
}
