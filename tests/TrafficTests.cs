/*
 * Checks the traffic layer on the ring scene. Start rebuilds the world with a fixed random seed
 * and a given number of traffic vehicles, runs one frame, and keeps the TileGenerator,
 * MissionControl and RoadManager it reads. Put writes a car's per-car arrays directly so a test
 * can set up a follow or light situation. Each test then steps frames and checks positions, speeds
 * or status flags. Car 0 is always the taxi, so traffic indexes start at 1.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrafficTests
{
	TileGenerator traffic;
	RoadManager roads;
	MissionControl mission;

	/// <summary>
	/// Seeding Random with 1 makes spawn places repeat from run to run, and the single frame
	/// creates and places the traffic before any test reads it.
	/// </summary>
	void Start(int vehicles)
	{
		Engine.Reset();
		UnityEngine.Random.seed = 1;
		GameObject world = Scene.World(0, Scene.Ring);
		Level.Traffic(world, vehicles, new Vector3(640, 0, 60));
		Engine.Frame();
		traffic = world.GetComponent<TileGenerator>();
		mission = world.GetComponent<MissionControl>();
		roads = Level.Roads;
	}

	/// <summary>
	/// Finds the segment whose first link, slot 0 of the four-slot NextPointIndex stride, points at
	/// node. The search is linear, and First throws if no segment leads there.
	/// </summary>
	int Before(int node) { return Enumerable.Range(0, roads.PointsFrom.Count).First(i => roads.NextPointIndex[i * 4] == node); }

	// Puts a car on the segment that ends at node, that far along it.
	void Put(int car, int node, float along, float speed)
	{
		// Fills the car's four-point window, from two segments back through the point after node,
		// so steering has its whole neighbourhood.
		int from = Before(node);
		traffic.PosIndex[car] = node;
		traffic.prevtarget[car] = roads.PointsFrom[Before(from)];
		traffic.lasttarget[car] = roads.PointsFrom[from];
		traffic.target[car] = roads.PointsFrom[node];
		traffic.nexttarget[car] = roads.PointsFrom[roads.NextPointIndex[node * 4]];
		traffic.t[car] = along;
		// Setting MaxSpeed equal to Speed starts the car at that speed and caps it there, and a
		// speed of 0 parks it.
		traffic.VehicleData[car].MaxSpeed = traffic.VehicleData[car].Speed = speed;
	}

	[Fact]
	public void TrafficStartsOnRoadNodesAwayFromThePlayerAndDrivesAlongTheLinks()
	{
		Start(6);
		Assert.Equal("Taxi", traffic.Cars[0].name);
		// Seven cars means the taxi plus the six traffic vehicles asked for.
		Assert.Equal(7, traffic.Cars.Count);
		Vector3 player = mission.PlayerPos;
		for (int c = 1; c < 7; c++)
		{
			Vector3 at = traffic.Cars[c].transform.position;
			Assert.True(Vector3.Distance(roads.PointsFrom[Before(traffic.PosIndex[c])], at) < 0.5f);   // one frame of driving
			// The spawn rules are more than 30 units from the player and at least 14 units from
			// every earlier car.
			Assert.True(Vector3.Distance(player, at) > 30);
			for (int other = 1; other < c; other++)
				Assert.True(Vector3.Distance(traffic.Cars[other].transform.position, at) >= 14);
		}

		int[] node = traffic.PosIndex.Take(7).ToArray();
		int[] passed = new int[7];
		for (int frame = 0; frame < 600; frame++)
		{
			Engine.Frame();
			for (int c = 1; c < 7; c++)
				if (traffic.PosIndex[c] != node[c])
				{
					// Each node change must be exactly one step along slot 0, so no node is ever
					// skipped.
					Assert.Equal(roads.NextPointIndex[node[c] * 4], traffic.PosIndex[c]);
					node[c] = traffic.PosIndex[c];
					passed[c]++;
				}
		}
		Assert.All(passed.Skip(1), count => Assert.True(count >= 3));
	}

	[Fact]
	public void CarStopsBehindACarCloseAhead()
	{
		Start(2);
		Put(1, 20, 0.9f, 0);
		// Car 2 starts one segment behind the parked car 1 at speed 30, so it must brake rather
		// than pass through.
		Put(2, Before(20), 0.2f, 30);

		Engine.Frame(300);
		Assert.Equal(0, traffic.VehicleData[2].Speed);
		float gap = Vector3.Distance(traffic.Cars[1].transform.position, traffic.Cars[2].transform.position);
		Assert.InRange(gap, 4, 15);
	}

	[Fact]
	public void RedLightHoldsACarAtATrafficLightPointUntilGreen()
	{
		Start(1);
		Put(1, 20, 0.9f, 30);
		// Node type 1002 on the point after node 20 puts a light in the car's way.
		roads.PointsType[roads.NextPointIndex[20 * 4]] = 1002;

		Engine.Frame(60);   // the light is red for the first two seconds of its cycle
		Vector3 held = traffic.Cars[1].transform.position;
		Assert.Equal(10, traffic.VehicleData[1].Action);
		Assert.Equal(0, traffic.VehicleData[1].Speed);
		Assert.True(Vector3.Distance(held, roads.PointsFrom[20]) < 3);
		// After 50 more frames the position must be exactly the same, not merely close.
		Engine.Frame(50);
		Assert.Equal(held, traffic.Cars[1].transform.position);

		Engine.Frame(120);  // green
		Assert.True(Vector3.Distance(held, traffic.Cars[1].transform.position) > 5);
	}

	[Fact]
	public void CarNearThePlayerSwitchesToPhysicsWithWheelsAndBackWhenFar()
	{
		Start(1);
		GameObject car = traffic.Cars[1];
		VehicleTrigger data = traffic.VehicleData[1];
		Assert.Null(car.rigidbody);

		// Moving the player onto the car must switch it to Status 2, with a 1200 kg rigidbody, an
		// enabled collider and visible wheels.
		mission.PlayerPos = car.transform.position;
		Engine.Frame();
		Assert.Equal(2, data.Status);
		Assert.Equal(1200, car.rigidbody.mass);
		Assert.True(car.collider.enabled);
		Assert.All(data.Wheels, wheel => Assert.True(wheel.renderer.enabled));

		// A player 100 units away must return it to Status 1 and remove the physics parts again.
		mission.PlayerPos = car.transform.position + new Vector3(0, 0, 100);
		Engine.Frame();
		Assert.Equal(1, data.Status);
		Assert.Null(car.rigidbody);
		Assert.False(car.collider.enabled);
		Assert.All(data.Wheels, wheel => Assert.False(wheel.renderer.enabled));
	}
}
