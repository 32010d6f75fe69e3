/*
 * Builds the mission scene straight from Level.Mission, without loading a level. Start also adds a
 * "Player"-tagged collider and a "Car"-tagged "Taxi" collider, then runs one frame. Each test
 * makes scene components with Thing, then sends them the collision and trigger messages the
 * physics engine would, using Collisions built by Hit. It checks what reaches MissionControl,
 * which objects are destroyed, and how renderers and transforms change over frames.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ThingsTests
{
	MissionControl mission;
	GameObject player, car;

	void Start(Action<MissionControl> setup = null, params (string key, int value)[] prefs)
	{
		// Level.Prefs resets the engine and then writes the given options, so each Start begins a
		// fresh scene.
		Level.Prefs(prefs);
		mission = Level.Mission(setup);
		player = new GameObject("Collider Base") { tag = "Player" };
		player.AddComponent<Collider>();
		car = new GameObject("Taxi") { tag = "Car" };
		car.AddComponent<Collider>();
		Engine.Frame();
	}

	/// <summary>
	/// Gives the component's object a Renderer so its visibility and material can be checked.
	/// </summary>
	static GameObject Thing<T>(string tag = "Untagged") where T : Component
	{
		GameObject thing = new GameObject(typeof(T).Name) { tag = tag };
		thing.AddComponent<Renderer>();
		thing.AddComponent<T>();
		return thing;
	}

	/// <summary>
	/// The contact's own collider sits on a new object tagged contactTag. EnemyDamage only counts a
	/// contact whose tag is "Enemy". The relative velocity along x gives the impact speed.
	/// </summary>
	static Collision Hit(GameObject other, float speed = 10, string contactTag = "Untagged")
	{
		GameObject part = new GameObject("Part") { tag = contactTag };
		return new Collision { gameObject = other, relativeVelocity = new Vector3(speed, 0, 0), contacts = new[] { new ContactPoint { thisCollider = part.AddComponent<Collider>(), otherCollider = other.collider } } };
	}

	[Fact]
	public void PickupsAddToTheMissionOnceAndDisappearWhereTheyShould()
	{
		Start(m => m.MissionRequiredValue = 10);
		GameObject box = Thing<BeverageBox>(), coin = Thing<Coin>(), bumped = Thing<Coin>(), bonus = Thing<TouchBonus>();
		// These counters are static and keep earlier tests' pickups, so the test compares with
		// their values read here.
		int boxes = BeverageBox.BoxesPickedUp, coins = Coin.BoxesPickedUp;

		box.SendMessage("OnCollisionEnter", Hit(car));
		Assert.Equal(0, mission.MissionCurrentValue);   // boxes are for the Player only
		box.SendMessage("OnCollisionEnter", Hit(player));
		coin.SendMessage("OnTriggerEnter", new GameObject("Rock").AddComponent<Collider>());
		coin.SendMessage("OnTriggerEnter", car.collider);
		bumped.SendMessage("OnCollisionEnter", Hit(player));
		bonus.SendMessage("OnCollisionEnter", Hit(player));
		bonus.SendMessage("OnCollisionEnter", Hit(player));
		Engine.Frame();
		// By now the box has been destroyed after the frame, so this third hit cannot count it
		// again.
		box.SendMessage("OnCollisionEnter", Hit(player));

		Assert.Equal(3, mission.MissionCurrentValue);
		Assert.Equal(boxes + 1, BeverageBox.BoxesPickedUp);
		Assert.Equal(coins + 2, Coin.BoxesPickedUp);
		// Picked-up boxes and coins compare equal to null once destroyed. The bonus object stays.
		Assert.True(box == null && coin == null && bumped == null);
		Assert.False(bonus == null);
	}

	[Fact]
	public void NegativeHitsCountOnceForEachObject()
	{
		Start(m => m.MissionAllowedNegativeValue = 5);
		GameObject cone = Thing<NegativeHit>(), barrel = Thing<NegativeHit>();
		// The cone is hit twice but counts once. The barrel counts only for the player's hit,
		// giving 2.
		cone.SendMessage("OnCollisionEnter", Hit(player));
		cone.SendMessage("OnCollisionEnter", Hit(player));
		barrel.SendMessage("OnCollisionEnter", Hit(car));
		barrel.SendMessage("OnCollisionEnter", Hit(player));
		Assert.Equal(2, mission.MissionNegativeValue);
	}

	[Fact]
	public void EnemyTakesDamageOnlyFromContactsTaggedEnemy()
	{
		Start(m => m.EnemyHealthX = 100);
		GameObject enemy = Thing<EnemyDamage>("Enemy");
		enemy.SendMessage("OnCollisionEnter", Hit(car, 5));
		Assert.Equal(100, mission.EnemyHealthX);
		enemy.SendMessage("OnCollisionEnter", Hit(car, 5, "Enemy"));
		// At the default difficulty's factor of 0.06, this hit at speed 5 costs 10 × 0.06 = 0.6.
		Assert.Equal(100 - 10 * 0.06f, mission.EnemyHealthX, 4);
		// An EnemyDamage object that is not tagged "Enemy" does no damage, even to a contact
		// tagged "Enemy".
		Thing<EnemyDamage>().SendMessage("OnCollisionEnter", Hit(car, 5, "Enemy"));
		Assert.Equal(100 - 10 * 0.06f, mission.EnemyHealthX, 4);
	}

	[Theory]
	[InlineData(0, false)]
	[InlineData(1, true)]
	public void PlayerCarLosesHealthFromTheImpactAndVibratesIfChosen(int vibrate, bool vibrated)
	{
		Start(m => m.IsHealthUsed = true, ("OptionVibrate", vibrate));
		GameObject body = Thing<PlayerDamage>("Car"), other = Thing<PlayerDamage>();
		Engine.Frame();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// Vibration shows up as a "Handheld.Vibrate" line on the console, so the test captures the
		// console output. The finally block restores it for the other tests.
		Console.SetOut(log);
		try
		{
			other.SendMessage("OnCollisionEnter", Hit(car, 50));
			Assert.Equal(100, mission.Health);
			body.SendMessage("OnCollisionEnter", Hit(car, 50));
		}
		finally { Console.SetOut(console); }
		// Only the "Car"-tagged body takes damage: a speed of 50 × 0.06 = 3 leaves 97.
		Assert.Equal(100 - 50 * 0.06f, mission.Health, 4);
		Assert.Equal(vibrated, log.ToString().Contains("Handheld.Vibrate"));
	}

	[Theory]
	[InlineData(0, 2)]
	[InlineData(1, 0)]
	public void CarriedBoxTouchingTheGroundFailsTheLevelOutsideFreeMode(int freeMode, int status)
	{
		Start(null, ("FreeMode", freeMode), ("Difficulity", 3));
		GameObject box = Thing<WorldTouch>();
		box.transform.parent = car.transform;
		Engine.Frame();
		box.SendMessage("OnCollisionEnter", Hit(new GameObject("Ground")));
		// Touching the ground detaches the carried box. The failure then takes effect within the
		// 130 frames, except in free mode.
		Assert.Null(box.transform.parent);
		Engine.Frame(130);
		Assert.Equal(status, mission.MissionStatus);
	}

	[Fact]
	public void ZonesFinishCheckpointSaveAndFailTheLevel()
	{
		Start(m => { m.RequiresArrivalAtFinishPoint = 1; m.MissionDescription = "Go"; });
		GameObject checkpoint = Thing<AreaEnter>(), finish = Thing<AreaEnter>(), save = Thing<Savepoint>(), end = Thing<FinalizeLevel>();
		checkpoint.GetComponent<AreaEnter>().Step = 1;
		checkpoint.GetComponent<AreaEnter>().Text = "Gate";
		checkpoint.GetComponent<AreaEnter>().Function = 1;
		save.transform.position = new Vector3(3, 0, 4);
		Engine.Frame();

		// A checkpoint zone ignores the car and counts only the player.
		checkpoint.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal("Go", mission.MissionDescription);
		checkpoint.SendMessage("OnTriggerEnter", player.collider);
		Assert.Equal("1/2\nGate", mission.MissionDescription);
		save.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(new Vector3(3, 0, 4), mission.LastSavePoint);
		// The finalize zone ignores an untagged collider. The save point, taken by the car, is
		// destroyed after the frame.
		end.SendMessage("OnTriggerEnter", new GameObject("Rock").AddComponent<Collider>());
		Engine.Frame();
		Assert.True(save == null);
		Assert.False(end == null);
		Assert.Equal(0, mission.MissionStatus);

		GameObject enemy = new GameObject("Van") { tag = "Enemy" };
		// An enemy reaching the finish first fails the level. The player arriving later does not
		// undo that.
		finish.SendMessage("OnTriggerEnter", enemy.AddComponent<Collider>());
		Assert.Equal("You didn't catch the criminals!", mission.MissionDescription);
		finish.SendMessage("OnTriggerEnter", player.collider);
		Engine.Frame(130);
		Assert.Equal(2, mission.MissionStatus);   // the escape stands

		Start(m => m.RequiresArrivalAtFinishPoint = 1);
		// With default settings, a zone the player enters finishes a level that needs arrival.
		Thing<AreaEnter>().SendMessage("OnTriggerEnter", player.collider);
		Assert.Equal(1, mission.MissionStatus);

		Start();
		end = Thing<FinalizeLevel>();
		// The car reaching FinalizeLevel finishes the level, and the zone is destroyed on the next
		// frame.
		end.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(1, mission.MissionStatus);
		Engine.Frame();
		Assert.True(end == null);
	}

	[Fact]
	public void StopCheckpointCountsAfterFiveStillFramesInLineBelowMinSpeed()
	{
		Start(m => m.MissionDescription = "Go");
		Material red = new Material(), green = new Material();
		GameObject stop = Thing<TriggerEnter>();
		TriggerEnter trigger = stop.GetComponent<TriggerEnter>();
		trigger.Step = 1;
		trigger.Text = "Parked";
		trigger.RedMaterial = red;
		trigger.GreenMaterial = green;
		// The player faces +x, 90°, just inside the stop zone.
		player.transform.position = new Vector3(0.5f, 0, 0);
		player.transform.eulerAngles = new Vector3(0, 90, 0);
		Engine.Frame();
		stop.SendMessage("OnTriggerEnter", player.collider);

		Engine.Frame(10);   // across the line
		Assert.Same(red, stop.renderer.sharedMaterial);
		Assert.Equal("Go", mission.MissionDescription);

		// Facing 180° for five frames asks the player to turn round. Facing 5° is in line, but at
		// speed 2 it only turns the zone green.
		player.transform.eulerAngles = new Vector3(0, 180, 0);
		Engine.Frame(5);
		Assert.Equal("Turn around", mission.MissionDescription);
		mission.MissionDescription = "Go";
		player.transform.eulerAngles = new Vector3(0, 5, 0);
		mission.PlayerSpeed = 2;
		Engine.Frame(5);
		Assert.Same(green, stop.renderer.sharedMaterial);
		Assert.Equal("Go", mission.MissionDescription);   // too fast
		mission.PlayerSpeed = 0;
		// Once the speed drops to 0, the next frame counts the checkpoint.
		Engine.Frame();
		Assert.Equal("1/2\nParked", mission.MissionDescription);

		// Leaving the zone turns it back to red.
		stop.SendMessage("OnTriggerExit", player.collider);
		Assert.Same(red, stop.renderer.sharedMaterial);
	}

	[Fact]
	public void PlayerPositionFeedsTheMissionEveryFrame()
	{
		Start();
		car.AddComponent<ObjectToMissionControl>();
		car.transform.position = new Vector3(1, 2, 3);
		Engine.Frame();
		car.transform.position = new Vector3(1, 2, 4);
		Engine.Frame();
		Assert.Equal(new Vector3(1, 2, 4), mission.PlayerPos);
		// Moving 1 unit in one 1/60 s frame gives a speed of 60.
		Assert.Equal(60, mission.PlayerSpeed, 2);
	}

	[Fact]
	public void LevelOfDetailHidesTheMeshesBeyondItsDistanceAndRestoresThem()
	{
		Start();
		GameObject house = new GameObject("House"), roof = new GameObject("Roof");
		new GameObject("Yard").transform.parent = house.transform;   // no mesh
		roof.transform.parent = house.transform;
		Mesh walls = new Mesh(), tiles = new Mesh();
		house.AddComponent<MeshFilter>().mesh = walls;
		roof.AddComponent<MeshFilter>().mesh = tiles;
		house.AddComponent<LevelOfDetail>().LodDistance = 100;
		house.transform.position = new Vector3(500, 0, 0);

		// From (420, 30, 0) the house at x 500 is √(80² + 30²) ≈ 85.4 away, inside the 100 of
		// LodDistance, so its meshes stay.
		mission.PlayerPos = new Vector3(420, 30, 0);
		Engine.Frame(51);
		Assert.Same(walls, house.GetComponent<MeshFilter>().mesh);
		mission.PlayerPos = new Vector3(399, 0, 0);
		// At x 399 the house is 101 away, so the meshes of the house and its child roof are
		// cleared. The Yard child has no MeshFilter.
		Engine.Frame(50);
		Assert.Null(house.GetComponent<MeshFilter>().mesh);
		Assert.Null(roof.GetComponent<MeshFilter>().mesh);
		// Back within 100, the original meshes come back.
		mission.PlayerPos = new Vector3(450, 0, 0);
		Engine.Frame(50);
		Assert.Same(walls, house.GetComponent<MeshFilter>().mesh);
		Assert.Same(tiles, roof.GetComponent<MeshFilter>().mesh);
	}

	[Fact]
	public void SceneryPulsesSlidesSpinsAndLoopsOncomingTrafficAheadOfThePlayer()
	{
		Start();
		GameObject light = Thing<RotationLight>(), platform = Thing<MyPlatform>(), coin = Thing<Coin>();
		GameObject[] vans = { Thing<MoveVehicle>(), Thing<MoveVehicle>() };
		foreach (GameObject van in vans)
		{
			van.AddComponent<Rigidbody>();
			van.transform.position = new Vector3(0, 0, 250);
		}
		mission.PlayerPos = new Vector3(100, 0, 250);
		Engine.Frame(30);

		// After 30 frames the platform has slid to x −0.6. Fifteen frames of 1/30 s slide it as
		// far again, so its speed does not depend on the frame rate.
		Assert.Equal(-0.6f, platform.transform.position.x, 3);
		Assert.Equal(50, coin.transform.eulerAngles.x, 1);
		// Both vans started at z 250 and end 6 apart. They also moved 15 × 29 / 60 = 7.25 along x,
		// to 242.75.
		Assert.Equal(new[] { 247f, 253f }, vans.Select(v => v.transform.position.z).OrderBy(z => z));
		Assert.All(vans, v => Assert.Equal(250 - 15 * 29 / 60f, v.transform.position.x, 2));
		Engine.Frame(15, 1f / 30);
		Assert.Equal(-1.2f, platform.transform.position.x, 3);   // the same speed at half the frame rate

		// Over 120 frames the light's scale pulses below 0.1 and above 0.9.
		float[] sizes = Enumerable.Range(0, 120).Select(i => { Engine.Frame(); return light.transform.localScale.x; }).ToArray();
		Assert.True(sizes.Min() < 0.1f && sizes.Max() > 0.9f);
		// H hides the light and freezes its scale.
		Engine.PressKey(KeyCode.H);
		Engine.Frame();
		Assert.False(light.renderer.enabled);
		float off = light.transform.localScale.x;
		Engine.Frame(10);
		Assert.Equal(off, light.transform.localScale.x);
	}
}
