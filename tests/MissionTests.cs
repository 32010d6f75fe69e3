/*
 * Runs whole levels through MissionControl. Each test sets the options with Level.Prefs, then
 * Start loads "Game01_Level01" with the scene from Level.Mission and runs one frame. The tests
 * then call the mission's public methods or advance frames with Engine.Frame, and check its status
 * and menu, the saved player preferences and the text in Level.Shown. The asserts expect
 * MissionStatus 0 while a level runs, 1 after a success and 2 after a failure.
 */
using System;
using UnityEngine;
using Xunit;

public class MissionTests
{
	/// <summary>
	/// The level's loader sets this field each time it builds the scene, so after a restart or a
	/// second Start it points at the new MissionControl, not the destroyed one.
	/// </summary>
	MissionControl mission;

	// Loads the level "Game01_Level01", mission 1 level 3, and runs its first frame.
	void Start(Action<MissionControl> setup = null)
	{
		// LastMission 1 and LastLevel 3 give the key prefix the asserts read, such as
		// "Mission01Level03Tries", and the "Mission 1 Level  3" texts.
		PlayerPrefs.SetInt("LastMission", 1);
		PlayerPrefs.SetInt("LastLevel", 3);
		// Start sets only these two keys, so options from an earlier Level.Prefs call, such as the
		// difficulty, still hold when a test calls Start a second time.
		Engine.RegisterLevel("Game01_Level01", () => mission = Level.Mission(setup));
		Engine.LoadLevel("Game01_Level01");
		Engine.Frame();
	}

	[Fact]
	public void LevelStartReadsTheOptionsBuildsTheControlsAndSpawnsThePlayerCar()
	{
		// Four earlier tries become five once the level loads, so each load counts one try.
		Level.Prefs(("SoundActive", 0), ("Mission01Level03Tries", 4));
		Start(m => { m.TimeLimit = 60; m.IsHealthUsed = true; });

		Assert.Equal(5, PlayerPrefs.GetInt("Mission01Level03Tries"));
		Assert.Equal(0, AudioListener.volume);
		foreach (string control in new[] { "ButtonLeft", "ButtonRight", "ButtonUp", "ButtonDown", "ButtonHandbrake", "guiMenu", "guiTime", "guiHealth", "guiGold", "guiCamera" })
			Assert.True(GameObject.Find(control).GetComponent<Joystick>().enabled);

		GameObject player = GameObject.Find("Player");
		Assert.Equal(new Vector3(10, 0, 20), player.transform.position);
		Assert.Same(player, GameObject.Find("CarCollection").GetComponent<StartGame>().cars[0]);
		Assert.Equal("CarCollection", player.transform.parent.name);
		// The start location's position becomes the first save point, and the _StartLocation
		// object is gone afterwards.
		Assert.Equal(new Vector3(10, 0, 20), mission.LastSavePoint);
		Assert.Null(GameObject.Find("_StartLocation"));
		// Only the first checkpoint is visible at the start.
		Assert.True(mission.Checkpoints[0].renderer.enabled);
		Assert.False(mission.Checkpoints[1].renderer.enabled);
	}

	/// <summary>
	/// The damage factor is fixed per difficulty, and the time limit of 60 is scaled: ×2 gives 120
	/// at difficulty 1, ×1.2 gives 72 at 2, and ×1 keeps 60 at 3.
	/// </summary>
	[Theory]
	[InlineData(1, 0.04f, 120)]
	[InlineData(2, 0.06f, 72)]
	[InlineData(3, 0.1f, 60)]
	public void DifficultyScalesDamageAndTimeLimit(int difficulty, float damage, float time)
	{
		Level.Prefs(("Difficulity", difficulty));
		Start(m => m.TimeLimit = 60);
		Assert.Equal(damage, mission.DamageFactor, 5);
		Assert.Equal(time, mission.TimeLimit, 3);
	}

	/// <summary>
	/// The first Start raises the 18 tries to 19 and unlocks nothing. The second raises them to 20,
	/// which sets Mission01 to 4, the level after 3.
	/// </summary>
	[Fact]
	public void TwentiethTryUnlocksTheNextLevel()
	{
		Level.Prefs(("Mission01Level03Tries", 18));
		Start();
		Assert.False(PlayerPrefs.HasKey("Mission01"));
		Start();
		Assert.Equal(20, PlayerPrefs.GetInt("Mission01Level03Tries"));
		Assert.Equal(4, PlayerPrefs.GetInt("Mission01"));
	}

	[Fact]
	public void ReachingTheRequiredValueFinishesOnceAndSavesTheResults()
	{
		Level.Prefs();
		// At the default difficulty the limit of 50 becomes 60 s. After one second of frames, 59 s
		// are left.
		Start(m => { m.MissionRequiredValue = 2; m.TimeLimit = 50; m.IsHealthUsed = true; });
		Engine.Frame(60);
		// A second argument of 1 applies the full amount, so health goes from 100 to 80. The
		// damage test shows that 0 scales the amount by the damage factor.
		mission.AddHealth(-20, 1);
		mission.AddValue(1);
		Assert.Equal(0, mission.MissionStatus);
		mission.AddValue(1);

		Assert.Equal(1, mission.MissionStatus);
		Assert.Equal(1, mission.MenuIndex);
		int timeLeft = 60 - 1;
		Assert.Equal(2, PlayerPrefs.GetInt("Mission01Level03Gold"));
		Assert.Equal(timeLeft, PlayerPrefs.GetInt("Mission01Level03Time"));
		Assert.Equal(80, PlayerPrefs.GetInt("Mission01Level03Health"));
		// 2000 + 4000 + 11800 = 17800 points.
		Assert.Equal(2000 + 80 * 50 + timeLeft * 200, PlayerPrefs.GetInt("Mission01Level03Points"));
		Assert.Equal(4, PlayerPrefs.GetInt("Mission01"));

		// Once the level is finished, more value and a second FinalizeLevel leave the saved gold
		// at 2.
		mission.AddValue(5);
		mission.FinalizeLevel();
		Assert.Equal(2, PlayerPrefs.GetInt("Mission01Level03Gold"));
		Engine.Frame();
		Assert.Contains("Mission 1 Level  3 completed!", Level.Shown);
		Assert.Contains("Next", Level.Shown);
	}

	[Fact]
	public void FinishPointAndEnemyGoalsFinishTheLevel()
	{
		Level.Prefs(("Difficulity", 3));
		// The level needs both the value and an arrival. An arrival made before the value is
		// reached does not finish the level, so the test arrives a second time.
		Start(m => { m.MissionRequiredValue = 1; m.RequiresArrivalAtFinishPoint = 1; });
		mission.ArrivedAtFinishPoint();
		mission.AddValue(1);
		Assert.Equal(0, mission.MissionStatus);
		mission.ArrivedAtFinishPoint();
		Assert.Equal(1, mission.MissionStatus);

		// Difficulty 3 still applies, so each HitEnemy(-10) costs 10 × 0.1 = 1: 2 drops to 1, then
		// to 0, and that finishes the level.
		Start(m => m.EnemyHealthX = 2);
		mission.HitEnemy(-10);
		Assert.Equal(1, mission.EnemyHealthX, 4);
		mission.HitEnemy(-10);
		Assert.Equal(0, mission.EnemyHealthX);
		Assert.Equal(1, mission.MissionStatus);
	}

	[Fact]
	public void CheckpointsCountInOrderWhenStoppedWithThePickupsDone()
	{
		Level.Prefs();
		Start(m => { m.MissionRequiredValue = 1; m.RequiresArrivalAtFinishPoint = 1; });
		// Checkpoint 2 is ignored while checkpoint 1 is still due.
		mission.OnCheckpoint(2, "Second", 1, false);
		Assert.Equal(string.Empty, mission.MissionDescription);

		mission.PlayerSpeed = 5;
		// With the last argument true the checkpoint needs the car stopped: at speed 5 it only
		// says "Stop", and at 0 it counts.
		mission.OnCheckpoint(1, "First", 1, true);
		Assert.Equal("Stop", mission.MissionDescription);
		mission.PlayerSpeed = 0;
		mission.OnCheckpoint(1, "First", 1, true);
		Assert.Equal("1/2\nFirst", mission.MissionDescription);
		// Counting a checkpoint hides it and shows the next one.
		Assert.False(mission.Checkpoints[0].renderer.enabled);
		Assert.True(mission.Checkpoints[1].renderer.enabled);

		// Reaching the last checkpoint with none of the required pickups names the shortfall and
		// does not finish. After AddValue the same checkpoint finishes the level.
		mission.OnCheckpoint(2, "Finish", 0, false);
		Assert.Equal("You didn't pickup what is required: 0/1!", mission.MissionDescription);
		mission.AddValue(1);
		Assert.Equal(0, mission.MissionStatus);
		mission.OnCheckpoint(2, "Finish", 0, false);
		Assert.Equal(1, mission.MissionStatus);
	}

	[Fact]
	public void FailingShowsTheMessageAtOnceAndTheFailedStateTwoSecondsLater()
	{
		Level.Prefs(("Difficulity", 3));
		Start();
		// Function 3 fails the level with "Wrong way". The message shows at once, but the status
		// stays 0 for 111 frames and is 2 by frame 131, about two seconds at 60 frames a second.
		mission.OnCheckpoint(1, string.Empty, 3, false);
		mission.FailLevel("Time's up!", 0);   // a failure under way is neither repeated nor turned into a success
		mission.FinalizeLevel();
		Engine.Frame();
		Assert.Equal(0, mission.MissionStatus);
		Assert.Contains("Wrong way", Level.Shown);
		Engine.Frame(110);
		Assert.Equal(0, mission.MissionStatus);
		Engine.Frame(20);
		Assert.Equal(2, mission.MissionStatus);
		Assert.Equal(1, mission.MenuIndex);
		Assert.Contains("Mission 1 Level  3 failed!", Level.Shown);
		// No results are saved on a failure.
		Assert.False(PlayerPrefs.HasKey("Mission01Level03Gold"));
	}

	[Theory]
	[InlineData("hits", "Too many negative hits")]
	[InlineData("sea", "Sleeping with the fishes")]
	[InlineData("time", "Time's up!")]
	public void LevelFailsFor(string cause, string message)
	{
		Level.Prefs(("Difficulity", 3));
		// At difficulty 3 the 3 s limit stays 3 s, or 180 frames. Two hits reach the allowed 2,
		// and a height below sea level 0 drowns the car.
		Start(m => { m.MissionAllowedNegativeValue = 2; m.SeaLevel = 0; m.TimeLimit = 3; m.IsHealthUsed = true; });
		if (cause == "hits")
		{
			mission.AddHit(1);
			Assert.Equal(string.Empty, mission.MissionDescription);
			mission.AddHit(1);
		}
		if (cause == "sea")
		{
			mission.UpdatePlayerPos(0, 1, 0);
			Assert.Equal(string.Empty, mission.MissionDescription);
			mission.UpdatePlayerPos(0, -1, 0);
		}
		if (cause == "time")
		{
			// 1 + 170 = 171 frames are still inside the limit, and 181 are past it.
			Engine.Frame(170);
			Assert.Equal(string.Empty, mission.MissionDescription);
			Engine.Frame(10);
		}
		Assert.Equal(message, mission.MissionDescription);
		Engine.Frame(130);
		Assert.Equal(2, mission.MissionStatus);
	}

	[Fact]
	public void DamageWarnsAtFiftyAndTwentyFiveAndFailsAtZero()
	{
		Level.Prefs(("Difficulity", 3));
		Start(m => m.IsHealthUsed = true);
		// 0 scales the amount by 0.1, so -10 costs 1.
		mission.AddHealth(-10, 0);
		Assert.Equal(99, mission.Health, 4);
		// 99 − 44 = 55 is still above 50, so no warning yet.
		mission.AddHealth(-44, 1);
		Assert.Equal(string.Empty, mission.MissionDescription);
		// Crossing 50 gives the medium warning at 45%, and crossing 25 gives the heavy one at 20%.
		// The last −25 would give −5, but health stops at 0.
		mission.AddHealth(-10, 1);
		Assert.Equal("Medium damage\nHealth: 45%", mission.MissionDescription);
		mission.AddHealth(-25, 1);
		Assert.Equal("Heavy damage\nHealth: 20%", mission.MissionDescription);
		mission.AddHealth(-25, 1);
		Assert.Equal(0, mission.Health);
		Assert.Equal("Total damage", mission.MissionDescription);
	}

	[Fact]
	public void FreeModeHidesTheCheckpointsAndNeitherFailsNorFinishes()
	{
		Level.Prefs(("FreeMode", 1));
		// Every goal and every limit is set low here, so any failure or finish would show within
		// the 300 frames.
		Start(m => { m.MissionRequiredValue = 1; m.MissionAllowedNegativeValue = 1; m.TimeLimit = 1; m.IsHealthUsed = true; m.EnemyHealthX = 1; });
		Assert.All(mission.Checkpoints, c => Assert.False(c.renderer.enabled));
		// Free mode moves the checkpoints out of the way to (−1000, −1000, −1000) as well as
		// hiding them.
		Assert.Equal(new Vector3(-1000, -1000, -1000), mission.Checkpoints[0].transform.position);
		mission.AddValue(1);
		mission.AddHit(1);
		mission.AddHealth(-200, 1);
		mission.HitEnemy(-100);
		mission.OnCheckpoint(1, string.Empty, 0, false);
		Engine.Frame(300);
		Assert.Equal(0, mission.MissionStatus);
		Assert.Equal(100, mission.Health);
	}

	[Fact]
	public void HudShowsTheFrameRateAndTunesTheRenderingDistanceToIt()
	{
		Level.Prefs(("Difficulity", 3));
		Start(m => { m.MissionDescription = "Find the target"; m.MissionAllowedNegativeValue = 3; m.EnemyHealthX = 50; });
		Engine.Frame(2);
		// The HUD shows the frame rate and the far clip distance, starting at 1000 m with 60
		// frames a second.
		Assert.Contains("60 fps 1000m", Level.Shown);
		Assert.Contains("Find the target", Level.Shown);

		Engine.Frame(198);
		Camera camera = GameObject.Find("Camera Main").camera;
		// After 200 frames at 60 fps the far clip is 600, and it is saved under AllLevels1.
		// Another 200 frames at 20 fps lower it to 540.
		Assert.Equal(600, camera.farClipPlane);
		Assert.Equal(600, PlayerPrefs.GetFloat("AllLevels1", 0));
		Engine.Frame(200, 1f / 20);
		Assert.Equal(540, camera.farClipPlane, 3);
		Engine.Frame(3, 1f / 20);
		Assert.Contains("20 fps 540m", Level.Shown);

		// Driving off hides the briefing; the counters show instead.
		mission.UpdatePlayerPos(0, 0, 400);
		// Checkpoint 1 stands at z 200.
		mission.UpdatePlayerPos(0, 0, 320);
		Engine.Frame();
		Assert.DoesNotContain("Find the target", Level.Shown);
		Assert.Contains("Hits: 0/3", Level.Shown);
		Assert.Contains("Enemy: 50%", Level.Shown);
		Engine.Frame(60);
		// At z 150 the car is 50 m from checkpoint 1.
		mission.UpdatePlayerPos(0, 0, 150);
		Engine.Frame();
		Assert.Contains("Approaching target", Level.Shown);
	}

	[Fact]
	public void EscapePausesAndTheMenuResumesRestartsGoesToTheMainMenuAndQuits()
	{
		Level.Prefs(("Difficulity", 3));
		Start();
		Engine.RegisterLevel("Game01_MainMenu", () => new GameObject("MainMenu"));
		Engine.Frame(60);
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		// The paused time is read one frame after Escape, when the pause has taken effect.
		int pausedAt = mission.GameTime;
		Engine.Frame(120);
		Assert.Equal(1, mission.MenuIndex);
		Assert.Equal(pausedAt, mission.GameTime);
		// The pause slows time to 0.0001 rather than stopping it, yet GameTime does not move.
		Assert.Equal(0.0001f, Time.timeScale);

		Assert.True(Engine.ClickButton("Resume"));
		Engine.Frame(120);
		Assert.Equal(0, mission.MenuIndex);
		Assert.Equal(1, Time.timeScale);
		// SoundActive is unset after Level.Prefs, so resuming turns the sound back to full volume.
		Assert.Equal(1, AudioListener.volume);
		Assert.True(mission.GameTime >= pausedAt + 1);

		MissionControl first = mission;
		// Turning the sound off here is only picked up by the restarted level, which reads the
		// option at start and leaves the volume at 0 after Escape resumes it.
		PlayerPrefs.SetInt("SoundActive", 0);
		mission.MenuIndex = 1;
		Engine.Frame();
		Assert.True(Engine.ClickButton("Restart"));
		Engine.Frame(10);
		Assert.NotSame(first, mission);
		// Comparing to null is true for a destroyed Unity object, so the old mission was torn down
		// by the reload.
		Assert.True(first == null);
		// The restart loads the level again, which counts a second try.
		Assert.Equal(2, PlayerPrefs.GetInt("Mission01Level03Tries"));
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.Equal(1, mission.MenuIndex);
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.Equal(0, mission.MenuIndex);
		Assert.Equal(0, AudioListener.volume);

		mission.MenuIndex = 1;
		Engine.Frame();
		Assert.True(Engine.ClickButton("Menu"));
		Engine.Frame(10);
		// The Menu button loads the level registered as "Game01_MainMenu" and removes the
		// mission's "_World".
		Assert.Equal("Game01_MainMenu", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("MainMenu"));
		Assert.Null(GameObject.Find("_World"));
	}

	[Fact]
	public void QuitThanksThePlayerAndQuits()
	{
		Level.Prefs();
		Start(m => m.MissionRequiredValue = 1);
		// Finishing the level shows the end menu, which offers the Quit button.
		mission.AddValue(1);
		Engine.Frame();
		Assert.True(Engine.ClickButton("Quit"));
		Engine.Frame(2);
		Assert.Contains("Thank you for playing", Level.Shown);
		Engine.Frame(10);
		Assert.True(Engine.QuitRequested);
	}
}
