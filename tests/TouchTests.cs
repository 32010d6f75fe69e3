/*
 * Loads "Game01_Level01" with the mission scene, plus a CarCamerasController with two views on the
 * main camera. The tests then feed simulated touches to the level's Joystick controls and check
 * the camera, the menu, the dials and the stick values. On places a finger at the centre of a
 * control's GUITexture pixel inset, and Tap presses on one frame and lifts on the next. The last
 * two tests build a single pad or a touchable box without loading a level.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class TouchTests
{
	MissionControl mission;
	Transform[] views;

	void Start(Action<MissionControl> setup = null)
	{
		// This Start resets the engine itself, since no options are set through Level.Prefs.
		Engine.Reset();
		Engine.RegisterLevel("Game01_Level01", () =>
		{
			mission = Level.Mission(setup);
			views = new[] { new GameObject("View1").transform, new GameObject("View2").transform };
			// Only the second view is moved, so the camera's position shows which view it is on.
			views[1].position = new Vector3(5, 2, 0);
			GameObject.Find("Camera Main").AddComponent<CarCamerasController>().Views = views;
		});
		Engine.LoadLevel("Game01_Level01");
		Engine.Frame(2);
	}

	static Joystick Control(string name) { return GameObject.Find(name).GetComponent<Joystick>(); }

	// A finger at the middle of a control's texture.
	static Touch On(string control, TouchPhase phase, int finger = 0)
	{
		Rect r = GameObject.Find(control).GetComponent<GUITexture>().pixelInset;
		return new Touch { fingerId = finger, phase = phase, position = new Vector2(r.x + r.width / 2, r.y + r.height / 2) };
	}

	static void Tap(string control)
	{
		Engine.SetTouches(On(control, TouchPhase.Began));
		Engine.Frame();
		Engine.SetTouches(On(control, TouchPhase.Ended));
		Engine.Frame();
	}

	[Fact]
	public void LiftingOnTheNamedControlsSwitchesTheCameraOpensTheMenuAndReloads()
	{
		Start(m => m.TimeLimit = 60);
		Transform camera = GameObject.Find("Camera Main").transform;
		Engine.SetTouches(On("guiCamera", TouchPhase.Began));
		Engine.Frame();
		Assert.Null(camera.parent);   // holding does nothing

		// Lifting the finger off guiCamera switches the camera to the next view: it is parented to
		// that view and takes its position. A second tap goes back to the first view.
		Engine.SetTouches(On("guiCamera", TouchPhase.Ended));
		Engine.Frame();
		Assert.Same(views[1], camera.parent);
		Assert.Equal(new Vector3(5, 2, 0), camera.position);
		Tap("guiCamera");
		Assert.Same(views[0], camera.parent);

		Tap("guiMenu");
		Assert.Equal(1, mission.MenuIndex);
		Assert.Contains("Resume", Level.Shown);

		MissionControl before = mission;
		// Lifting on guiTime reloads the level, so the loader sets a new MissionControl.
		Tap("guiTime");
		Assert.NotSame(before, mission);
	}

	[Fact]
	public void DialsShowHealthTimeAndGold()
	{
		Start(m => { m.TimeLimit = 60; m.IsHealthUsed = true; });   // 72 s at the default difficulty
		mission.AddHealth(-25, 1);
		mission.AddValue(7);
		Engine.Frame(60);

		// 75% health turns the dial to 270°, or 0.75 × 360.
		Assert.Equal(270, Control("guiHealth").angle);
		// With a 72 s limit the time dial turns 360 / 72 = 5° a second, and about one second has
		// passed, leaving 71 s.
		Assert.Equal(5, Control("guiTime").angle);
		Assert.Contains("71s", Level.Shown);
		Rect gold = GameObject.Find("guiGold").GetComponent<GUITexture>().pixelInset;
		// The gold count is drawn as a label at the gold texture's x.
		Assert.Contains(Engine.Drawn, d => d.Kind == "Label" && d.Text == "7" && d.Rect.x == gold.x);
	}

	[Fact]
	public void TapsWithinTheWindowCountTogether()
	{
		Start();
		Tap("ButtonUp");
		Assert.Equal(1, Control("ButtonUp").tapCount);
		Tap("ButtonUp");
		Assert.Equal(2, Control("ButtonUp").tapCount);
		// Twenty idle frames end the tap window, and the count starts again at 1.
		Engine.Frame(20);
		Assert.Equal(0, Control("ButtonUp").tapCount);
		Tap("ButtonUp");
		Assert.Equal(1, Control("ButtonUp").tapCount);
	}

	[Fact]
	public void FingerThatAnotherControlLatchesIsReleased()
	{
		Start();
		Engine.SetTouches(On("ButtonLeft", TouchPhase.Began), On("ButtonUp", TouchPhase.Began, 1));
		Engine.Frame();
		Assert.True(Control("ButtonLeft").isFingerDown);

		// Finger 0 moves from ButtonLeft onto guiMenu. guiMenu takes it and ButtonLeft lets go,
		// while finger 1 stays on ButtonUp.
		Engine.SetTouches(On("guiMenu", TouchPhase.Moved), On("ButtonUp", TouchPhase.Stationary, 1));
		Engine.Frame();
		Assert.False(Control("ButtonLeft").isFingerDown);
		Assert.True(Control("guiMenu").isFingerDown);
		Assert.True(Control("ButtonUp").isFingerDown);
	}

	[Fact]
	public void PositionHasADeadZoneAndIsNormalisedBeyondIt()
	{
		Engine.Reset();
		GameObject pad = new GameObject("Pad");
		pad.AddComponent<GUITexture>().texture = new Texture2D();
		pad.GetComponent<GUITexture>().pixelInset = new Rect(100, 100, 100, 100);
		Joystick stick = pad.AddComponent<Joystick>();
		stick.deadZone = new Vector2(0.2f, 0.2f);
		stick.normalize = true;

		// The texture follows the finger: 5 and 30 pixels off its centre are 0.1 and 0.6 of its travel.
		Engine.SetTouches(new Touch { position = new Vector2(155, 180), phase = TouchPhase.Began });
		Engine.Frame();
		// The pad spans 100 to 200, centred at 150. Offsets of 5 and 30 against its half size of
		// 50 are 0.1 and 0.6. 0.1 is inside the 0.2 dead zone, and 0.6 is normalised to (0.6 −
		// 0.2) / (1 − 0.2) = 0.5.
		Assert.Equal(0, stick.position.x);
		Assert.Equal(0.5f, stick.position.y, 4);

		stick.normalize = false;
		// Without normalising, a finger past the pad's range gives (1, −1).
		Engine.SetTouches(new Touch { position = new Vector2(250, 40), phase = TouchPhase.Moved });
		Engine.Frame();
		Assert.Equal(new Vector2(1, -1), stick.position);
	}

	/// <summary>
	/// Counts the OnMouseDown messages that TouchControl sends.
	/// </summary>
	class Touched : MonoBehaviour
	{
		public int Count;
		void OnMouseDown() { Count++; }
	}

	[Fact]
	public void TouchingAnObjectWhitensItAndSendsItOnMouseDown()
	{
		Engine.Reset();
		GameObject camera = new GameObject("Camera Main") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 1, -10);
		GameObject box = new GameObject("Box");
		box.transform.position = new Vector3(0, 1, 0);
		box.transform.localScale = new Vector3(2, 2, 2);
		box.AddComponent<Collider>();
		box.AddComponent<Renderer>().material.color = new Color(1, 0, 0, 1);
		box.AddComponent<TouchControl>();
		Touched touched = box.AddComponent<Touched>();
		// Clearing the last touch time keeps a touch from an earlier test from blocking the first
		// touch here.
		TouchControl.LastTouch = DateTime.MinValue;

		// A touch off the box neither counts nor changes its red colour. A touch on it whitens it
		// and sends OnMouseDown.
		Engine.SetTouches(new Touch { position = new Vector2(20, 20), phase = TouchPhase.Began });
		Engine.Frame();
		Assert.Equal(0, touched.Count);
		Assert.Equal(0, box.renderer.material.color.g);

		Engine.SetTouches(new Touch { position = new Vector2(400, 240), phase = TouchPhase.Began });
		Engine.Frame();
		Assert.Equal(1, touched.Count);
		Assert.Equal(Color.white, box.renderer.material.color);

		Engine.SetTouches(new Touch { position = new Vector2(400, 240), phase = TouchPhase.Began });
		Engine.Frame();
		Assert.Equal(1, touched.Count);   // within 50 ms of the last
		Thread.Sleep(60);
		Engine.SetTouches(new Touch { position = new Vector2(400, 240), phase = TouchPhase.Began });
		Engine.Frame();
		Assert.Equal(2, touched.Count);
	}
}
