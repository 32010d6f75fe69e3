/*
 * Runs one driving mission level as a Unity component. Start resets per-run state, reads settings
 * and progress from PlayerPrefs, counts the attempt, scales damage and time limit by difficulty,
 * builds the touch controls and spawns the player car at the start marker. Public methods such as
 * OnCheckpoint, AddValue, AddHit, HitEnemy, AddHealth, UpdatePlayerPos and ArrivedAtFinishPoint
 * take event reports and move MissionStatus from 0 to 1 through FinalizeLevel, or to 2 through
 * FailLevel after a two-second delay. Update advances game time, enforces the time limit, tracks
 * the active checkpoint and tunes the camera far clip plane from measured frame rate. OnGUI draws
 * from MissionStatus and MenuIndex, and its menu buttons start coroutines that reload, leave or
 * quit.
 */
using UnityEngine;
using System.Collections;

using System;

public class MissionControl : MonoBehaviour {

	public AudioClip Sound;
	public int MissionType = 1;

	/// <summary>
	/// Static and reloaded from PlayerPrefs in Start. They form the keys "MissionNN" and
	/// "MissionNNLevelNN" used for tries, results and unlocks.
	/// </summary>
	public static int LastMission;
	public static int LastLevel;

	/// <summary>
	/// Start sets this from PlayerPrefs with a default of 2. Only the values 1 and 2 scale
	/// DamageFactor and TimeLimit; any other value leaves both unchanged.
	/// </summary>
	public static int Difficulity = 2;
	public static int NegativeHits = 0;
	/// <summary>
	/// Start sets this to 1. It becomes 0 once the player drops below SeaLevel, so the sea failure
	/// fires only once. It is 2 while a scene reload or menu load is pending.
	/// </summary>
	public static int PlayerIsAlive = 1;
	public static bool WorldCreated = false;

	public bool ShowTargetDistance = true;
	public bool DisplayOptionFPS = true;


	/// <summary>
	/// Collected amount, raised by AddValue. Together with MissionRequiredValue it gates finishing.
	/// FinalizeLevel saves it as Gold and weights it 1000 per unit in the points.
	/// </summary>
	public int MissionCurrentValue = 0;
	public int MissionRequiredValue = 0;

	/// <summary>
	/// Accumulated by AddHit. Reaching MissionAllowedNegativeValue fails the level, so with an
	/// allowed value of 0 the first non-negative hit fails at once.
	/// </summary>
	public int MissionNegativeValue = 0;  
	public int MissionAllowedNegativeValue = 0;

	/// <summary>
	/// With 1, collecting enough value does not finish the level by itself; ArrivedAtFinishPoint
	/// must also be called. With 0, AddValue can finish the level.
	/// </summary>
	public int RequiresArrivalAtFinishPoint = 0;

	public int MissionStatus = 0;   // 0 - In progress, 1 - Success!, 2 - Failed
	private bool Failing = false;   // a failure waits its delay before MissionStatus is 2

	/// <summary>
	/// HitEnemy adds Value times DamageFactor. At or below 0 it clamps to 0 and finishes the level.
	/// OnGUI shows it as a percentage only while it is above 0.
	/// </summary>
	public float EnemyHealthX = 0;
	public bool IsHealthUsed = false;
	public bool FreeMode = false;

	public float SeaLevel = -1000.0f;
	/// <summary>
	/// In seconds. A value above 0 at Start enables the time check and adds the time dial.
	/// Difficulty scaling runs after that check.
	/// </summary>
	public float TimeLimit = 0;
	/// <summary>
	/// "Approaching target" appears when the horizontal distance crosses inward past this value
	/// between two frames.
	/// </summary>
	public float TargetWarningDistance = 100.0f;
	public float BriefingOffSpeed = 10.0f;
	public string MissionDescription = string.Empty;

	private GameObject CameraObject;

	private int IsTimeLimited = 0;

	/// <summary>
	/// Whole seconds truncated from GameTimeFloat, which stops while the menu is open. It is the
	/// clock that MessageTime is compared against.
	/// </summary>
	public int GameTime = 0;
	private float GameTimeFloat = 0;
	/// <summary>
	/// Recomputed each Update as the truncated TimeLimit minus GameTime. FinalizeLevel saves it and
	/// weights it 200 per second.
	/// </summary>
	private int TimeRemain = 0;

	private float OldHealth = 100.0f;
	public float Health = 100.0f;
	/// <summary>
	/// Scales car-impact damage in AddHealth and enemy hits in HitEnemy. For example, the default
	/// 0.1 becomes 0.04 at difficulty 1 and 0.06 at difficulty 2.
	/// </summary>
	public float DamageFactor = 0.1f;
	/// <summary>
	/// Array index of the visible checkpoint. OnCheckpoint accepts only number CurrentCheckpoint +
	/// 1, or -1.
	/// </summary>
	private int CurrentCheckpoint = 0;
	/// <summary>
	/// 0 while playing, 1 while the pause or result menu is shown. Update, OnGUI and UpdateMenu
	/// switch on it.
	/// </summary>
	public int MenuIndex = 0;

	public GameObject[] Checkpoints;
	public string TextBelowSeaLevel = "Sleeping with the fishes";
	/// <summary>
	/// Start loads this from PlayerPrefs with a default of 1000. LocalRenderingDistance is the
	/// working far clip distance: Update tunes it between 150 and MaxVisibilityRange and stores it
	/// under RenDistKey.
	/// </summary>
	public float RenderingDistance = 400.0f;
	public float MaxVisibilityRange = 600.00f;
	public float LocalRenderingDistance = 1000.0f;
	private string RenDistKey = "AllLevels1";
	public bool DoAutoDetect = true;
	/// <summary>
	/// MissionDescription is drawn while GameTime is below this value. The initial 1000 keeps the
	/// briefing up until UpdatePlayerPos hides it.
	/// </summary>
	private int MessageTime = 1000;
	private bool IsBriefingVisible = true;
	private bool paused = false;


	private Camera MainCamera;

	public Vector3 PlayerPos = new Vector3(0, 0, 0);
	public Vector3 OldPlayerPos = new Vector3(0, 0, 0);

	private Vector3 TargetPos = new Vector3(0, 0, 0);
	/// <summary>
	/// Radius within which a stopped car can complete a stop-required checkpoint from Update.
	/// </summary>
	private float TargetSize = 10.0f;

	private GameObject MainCameraObject;
	public Texture2D texture;

	public GUIStyle BigTextStyle;
	public GUIStyle MenuButtonStyle;
	public GUIStyle CenteredLabelStyle;
	public GUIStyle ControlTextStyle;
	public GUIStyle SmallControlTextStyle;

	public Font[] GuiFontSize;
	/// <summary>
	/// Vertical step between HUD counter rows; Start sets it from the screen width.
	/// </summary>
	private int FontOffset = 30;
	private string LastText = string.Empty;

	private DateTime StartTime;


	public float PlayerSpeed = 0;
	private float TargetDistance = 0;
	private float TargetAngle = 0;
	/// <summary>
	/// Previous frame's distance, used to detect the inward crossing of TargetWarningDistance.
	/// </summary>
	private float OldTargetDistance = 0;

	/// <summary>
	/// Arguments of the latest OnCheckpoint call, kept even when it was rejected, so Update can
	/// replay a stop-required checkpoint once the car stands still.
	/// </summary>
	private int LastCheckpoint = 0;
	private int LastFunction = 0;
	private bool LastRequiresStop = false;
	private bool SoundActive = true;

	public Vector3 LastSavePoint = new Vector3(0,0,0);

	private int LoadingTime = 0;
	/// <summary>
	/// Static copy of SoundActive that UpdateMenu reads when restoring volume.
	/// </summary>
	private static int SoundStatus = 1;  // 0 - Off, 1 - On
	/// <summary>
	/// Sum of Time.timeScale / Time.deltaTime over the frames counted so far; dividing by frames
	/// gives the average fps.
	/// </summary>
	private float accum = 0.0f;
	private int frames=0;
	private float fps=0.0f;

	private int Tries = 0;

	private GameObject guiMenu;
	private GameObject guiHealth;
	private GameObject guiCamera;
	private GameObject guiTime;
	private GameObject guiTarget;

	/// <summary>
	/// Booleans are stored as ints and only 1 reads as true. A missing key reads as 0 from GetInt,
	/// so it gives false.
	/// </summary>
	private static bool GetBool(string name) {
		int value = PlayerPrefs.GetInt(name);
		if (value == 1) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The default applies only when the key is absent. A stored value other than 1 gives false
	/// even when the default is true.
	/// </summary>
	private static  bool GetBool(string name, bool defaultValue) {
		if (PlayerPrefs.HasKey(name)) {
			return GetBool(name);
		}
		return defaultValue;
	}

	/// <summary>
	/// Reads the preference, which defaults to on, and sets the global AudioListener volume to 0 or
	/// 1. It also mirrors the choice into SoundStatus for UpdateMenu.
	/// </summary>
	private void UpdateSoundLevel () {
		SoundActive = GetBool("SoundActive", true);
		SoundStatus = SoundActive ? 1 : 0;
		Debug.Log ("Sound active: " + SoundActive);
		if (!SoundActive) {
			AudioListener.volume = 0.0f;
		}
		if (SoundActive) {
			AudioListener.volume = 1.0f;
		}
		Debug.Log ("!!!!!!!! SOUND SET " + SoundActive);
	}

	/// <summary>
	/// Statics survive scene reloads, so the per-run values are reset here first, before any saved
	/// settings are read.
	/// </summary>
	void Start () {
		Debug.Log ("----StartMission----!!!!");
		PlayerIsAlive = 1;
		Time.timeScale = 1;
		NegativeHits = 0;
		MissionStatus = 0;
		MenuIndex = 0;
		GameTime = 0;
		GameTimeFloat = 0;
		CurrentCheckpoint = 0;
		StartTime = DateTime.Now;
		if (TimeLimit > 0) {
			IsTimeLimited = 1;
		}
	
		LastMission = PlayerPrefs.GetInt ("LastMission", 0);
		LastLevel = PlayerPrefs.GetInt ("LastLevel", 0);

		// Difficulty level
		Difficulity = PlayerPrefs.GetInt ("Difficulity", 2);
		DisplayOptionFPS = GetBool("DisplayOptionFPS", true);
		RenderingDistance = PlayerPrefs.GetInt("RenderingDistance", 1000);
		LocalRenderingDistance = RenderingDistance;
		DoAutoDetect = GetBool("DoAutoDetect", true);
		FreeMode = GetBool("FreeMode", false);

		// For example, LastMission 3 and LastLevel 7 give "Mission03" and "Mission03Level07".
		// RMKey holds the highest unlocked level, which defaults to 1.
		string RMKey = "Mission" + LastMission.ToString("00");
		string RLKey = "Mission" + LastMission.ToString("00") + "Level" + LastLevel.ToString("00");
		int MissionDef = PlayerPrefs.GetInt(RMKey, 1);

		Tries = PlayerPrefs.GetInt(RLKey + "Tries", 0);
		Tries ++;

		PlayerPrefs.SetInt(RLKey + "Tries", Tries);
		Debug.Log (RLKey + "Tries");
		Debug.Log ("Tries: " + Tries);
		// After 20 starts of one level, the next level unlocks. For example, with LastLevel 4 and
		// a stored 4, the stored value becomes 5. The stored value is never lowered.
		if (Tries >= 20 &&  LastLevel+1 > MissionDef) {
			PlayerPrefs.SetInt(RMKey, LastLevel+1);
			Debug.Log ("SetTo: " + (LastLevel+1));
		}

		// With auto-detect on, the distance tuned in earlier runs overrides the setting. It falls
		// back to RenderingDistance when nothing has been saved.
		if (DoAutoDetect) {
			LocalRenderingDistance = PlayerPrefs.GetFloat(RenDistKey, RenderingDistance);
		}

		Debug.Log ("LocalRenderingDistance: " + LocalRenderingDistance);

		// Free mode hides every checkpoint and moves it to (-1000, -1000, -1000).
		if (Checkpoints != null && FreeMode) {
			for (int i = 0; i < Checkpoints.Length; i++) {
				Checkpoints [i].renderer.enabled = false;
				Checkpoints [i].transform.position = new Vector3 (-1000, -1000, -1000);
			}
		}

		UpdateCheckpoints ();
		UpdateSoundLevel ();

		// Adding a GUI
		
		GameObject ButtonLeft = AddInterface ("ButtonLeft", 0, "Textures/WheelL", string.Empty, 100, 0);
		// Codes 100 to 104 place the driving controls at the bottom-left and in a column on the
		// right edge. See AddInterface.
		GameObject ButtonRight = AddInterface ("ButtonRight", 0, "Textures/WheelR", string.Empty, 101, 0);
		GameObject ButtonUp = AddInterface ("ButtonUp", 0, "Textures/Gas", string.Empty, 102, 0);
		GameObject ButtonDown = AddInterface ("ButtonDown", 0, "Textures/Brake", string.Empty, 103, 0);
		GameObject ButtonHandbrake = AddInterface ("ButtonHandbrake", 0, "Textures/HandBrake", string.Empty, 104, 0);

		
		// MENU
	
		int TopRow = 0;

		// TopRow counts the icons in the top row, and each optional icon shifts the later ones
		// right. For example, with time but no health: menu 0, time 1, gold 2, camera 3.
		guiMenu = AddInterface ("guiMenu", 0, "Textures/back", string.Empty, TopRow + 0, 0);

		
		// TIME
		
		if (TimeLimit > 0) {
			guiTime = AddInterface ("guiTime", 0, "Textures/time", "Textures/dial", TopRow + 1, 2);
			TopRow++;
		}
		
		// Health
		
		if (IsHealthUsed) {
			guiHealth = AddInterface ("guiHealth", 0, "Textures/Health", "Textures/dial", TopRow + 1, 1);
			TopRow++;
		}
		
		// Gold
		AddInterface ("guiGold", 0, "Textures/gold", "Textures/dial", TopRow + 1, 3);
		TopRow++;
		
		guiCamera = AddInterface ("guiCamera", 0, "Textures/camera", string.Empty, TopRow + 1, 0);
		TopRow++;

		// Fonts are set only when exactly four are supplied. Widths under 640 use entries 1 and 0,
		// widths over 1000 use 3 and 2, and others use 2 and 1; FontOffset follows as 18, 37 or
		// 28.
		if (GuiFontSize.Length == 4)
		{
			if (Screen.width < 640) {
				BigTextStyle.font = GuiFontSize[1];
				CenteredLabelStyle.font = GuiFontSize[1];
				MenuButtonStyle.font = GuiFontSize[1];
				ControlTextStyle.font = GuiFontSize[1];
				SmallControlTextStyle.font = GuiFontSize[0];
				FontOffset = 18;
			} else {
				if (Screen.width > 1000) {
					BigTextStyle.font = GuiFontSize[3];
					CenteredLabelStyle.font = GuiFontSize[3];
					MenuButtonStyle.font = GuiFontSize[3];
					ControlTextStyle.font = GuiFontSize[3];
					SmallControlTextStyle.font = GuiFontSize[2];
					FontOffset = 37;
				} else {
					BigTextStyle.font = GuiFontSize[2];
					CenteredLabelStyle.font = GuiFontSize[2];
					MenuButtonStyle.font = GuiFontSize[2];
					ControlTextStyle.font = GuiFontSize[2];
					SmallControlTextStyle.font = GuiFontSize[1];
					FontOffset = 28;
				}
			}
		}

		// Adjusting the damage factors
		Debug.Log ("Difficulity level: " + Difficulity);
		Debug.Log ("Original damage factor: " + DamageFactor);
		Debug.Log ("Original time limit: " + TimeLimit);

		// For example, a 60 s limit becomes 120 s at difficulty 1 and 72 s at difficulty 2.
		if (Difficulity == 1)
		{
			DamageFactor = DamageFactor * 0.4f;
			Debug.Log ("New damage factor: " + DamageFactor);
			TimeLimit = TimeLimit * 2;
			Debug.Log ("New time limit: " + TimeLimit);
		}
		if (Difficulity == 2)
		{
			DamageFactor = DamageFactor * 0.6f;
			Debug.Log ("New damage factor: " + DamageFactor);
			TimeLimit = TimeLimit * 1.2f;
			Debug.Log ("New time limit: " + TimeLimit);

		}

		CameraObject = GameObject.Find ("Camera Main");

		// The marker's position and rotation are copied and the marker is destroyed. That point
		// becomes the save point, and the car prefab is spawned there and named "Player".
		GameObject StartLocation = GameObject.Find ("_StartLocation");
		if (StartLocation != null) {
			Vector3 CarPos = new Vector3(StartLocation.transform.position.x, StartLocation.transform.position.y, StartLocation.transform.position.z);
			Quaternion CarRot = StartLocation.transform.rotation;
			Destroy(StartLocation);

			SetSavePoint(CarPos);

			String p = "Ixdevex";
			GameObject PlayerCar = (GameObject) Instantiate(Resources.Load("Prefabs/" + p), CarPos, CarRot);
			PlayerCar.name = "Player";

			// Registers the car as entry 0 of StartGame.cars and parents it. Without a
			// CarCollection object, the car stays at the scene root.
			GameObject CarCollection = GameObject.Find ("CarCollection");
			if (CarCollection != null) {
				StartGame sg = CarCollection.GetComponent<StartGame>();
				sg.cars[0] = PlayerCar;
				PlayerCar.transform.parent = CarCollection.transform;
			}

		}

		Debug.Log ("----StartMission COMPLETED----");

	
	}


	/// <summary>
	/// Creates a GUITexture with a Joystick on a new object. Zero x and y scale lets pixelInset
	/// alone set its screen rectangle. bx is an eighth of the width, by a quarter of the height and
	/// rx a third of the height.
	/// </summary>
	GameObject AddInterface (string name, int mode, string textureback, string texturefront, int pos, int controlmode)
	{
		int bx = Screen.width / 8;
		int by = Screen.height / 4;
		int rx = Screen.height / 3;

		Texture2D texback = null;
		Texture2D texfront = null;

		if (textureback != string.Empty) {
			texback = (Texture2D)Resources.Load (textureback);
		}

		if (texturefront != string.Empty) {
			texfront = (Texture2D)Resources.Load (texturefront);
		}
		
		GameObject Control = new GameObject (name);
		Control.active = true;
		Control.AddComponent ("GUITexture");
		Control.transform.position = new Vector3 (0, 0, 0);
		Control.transform.localScale = new Vector3 (0, 0, 1);
		GUITexture GUI = Control.GetComponent ("GUITexture") as GUITexture;
		if (texback != null) {
			GUI.texture = texback;
		}
		
		// Top-row slot. For example, on an 800x480 screen bx is 100, so slot 2 sits at x 200, y
		// 380, since inset y counts up from the bottom.
		if (pos < 100) {
			GUI.pixelInset = new Rect (pos * bx, Screen.height - bx, bx, bx);
		} else {
			if (pos == 100) {
				// 100 and 101 are side-by-side squares at the bottom-left. 102 to 104 stack up the
				// right edge, one quarter of the height apart.
				GUI.pixelInset = new Rect (0, 0, rx, rx);
			} else {
				if (pos == 101) {
					GUI.pixelInset = new Rect (rx, 0, rx, rx);
				} else {
					if (pos == 102) {
						GUI.pixelInset = new Rect (Screen.width - by, Screen.height - by * 2, by, by);
					} else {
						if (pos == 103) {
							GUI.pixelInset = new Rect (Screen.width - by, Screen.height - by * 3, by, by);
						} else {
							if (pos == 104) {
								GUI.pixelInset = new Rect (Screen.width - by, Screen.height - by * 4, by, by);
							} else {
								// Codes above 104 use fifth-width slots along the bottom, starting
								// at (pos - 100) fifths.
								bx = Screen.width / 5;
								
								GUI.pixelInset = new Rect ((pos - 100) * bx, 0, bx, bx);
							}
						}
					}
				}
			}
		}

		GUI.enabled = true;
		
		// The tag and the Joystick component, with touchPad on, make the texture act as a touch
		// control. The front texture is handed to the joystick.
		Control.tag = "joystick";
		Control.AddComponent ("Joystick");
		Joystick joystick = Control.GetComponent ("Joystick") as Joystick;
		joystick.touchPad = true;
		joystick.enabled = true;
		joystick.ControlMode = controlmode;
		if (texfront != null) {
			joystick.texture = texfront;
		}
		return Control;


	}




	/// <summary>
	/// Ignored unless arrival is required, free mode is off and enough has been collected.
	/// FinalizeLevel guards against repeats.
	/// </summary>
	public void ArrivedAtFinishPoint()
	{
		if (RequiresArrivalAtFinishPoint == 1 && FreeMode == false)
		{
			if (MissionCurrentValue >= MissionRequiredValue)
			{
				FinalizeLevel();
			}
		}
	}


	/// <summary>
	/// The checks run in order: sequence, stop (speed above 3), then the collected amount for
	/// Function 0. Only a checkpoint that passes all three advances CurrentCheckpoint.
	/// </summary>
	public void OnCheckpoint (int i, string Text, int Function, bool RequiresStop)
	{
		Debug.Log ("On Checkpoint - Speed1: " + PlayerSpeed.ToString ("0.000"));
		LastCheckpoint = i;
		LastText = Text;
		LastFunction = Function;
		LastRequiresStop = RequiresStop;

		// -1 passes the order check. It sets CurrentCheckpoint to -1, so UpdateCheckpoints then
		// shows none and the next accepted number is 0.
		if ((i != CurrentCheckpoint + 1) && i != -1) {
			Debug.Log ("Not a correct checkpoint:");
			Debug.Log ("This is checkpoint = " + i);
			Debug.Log ("Needed checkpoint = " + (CurrentCheckpoint + 1));
			return;
		}

		// PlayerSpeed is units per second from UpdatePlayerPos. Update retries this checkpoint
		// once the car slows below 1 inside TargetSize.
		if (RequiresStop && PlayerSpeed > 3) {
			MessageTime = GameTime + 1;
			MissionDescription = "Stop";
			Debug.Log ("Need to stop");
			return;
		}


		if (Function == 0 && MissionCurrentValue < MissionRequiredValue) {
			MessageTime = GameTime + 1;
			MissionDescription = "You didn't pickup what is required: " +  MissionCurrentValue + "/" + MissionRequiredValue + "!";
			Debug.Log ("Not enoungt points");
			return;
		}
		
		Debug.Log ("DISPLAY TEXT Checkpoint " + i + "/" + Checkpoints.Length);

		// The division is integer. For example, a 60-character text shows for 2 + 2 = 4 seconds.
		MessageTime = GameTime + (2 + Text.Length / 25);  // 2 sec + 1 sec per 25 characters
		MissionDescription = string.Empty;

		if (i > 0) {
			MissionDescription = i + "/" + Checkpoints.Length + "\n";
		}
		MissionDescription += Text;
		CurrentCheckpoint = i;
		Debug.Log ("Set CURR Checkpoint to " + i + "/" + Checkpoints.Length);	

		// Function 0 is a finish and Function 3 fails the level. UpdateCheckpoints still runs
		// afterwards to move the target.
		if (Function == 0) {
			if (FreeMode == false) {
				FinalizeLevel ();
			}
		} else {
			if (Function == 3) {
				FailLevel("Wrong way", 1);
			}
		}
		
		UpdateCheckpoints ();
		
	}

	/// <summary>
	/// Hides every checkpoint, then shows Checkpoints[CurrentCheckpoint] and makes it the target,
	/// unless in free mode. OnCheckpoint next accepts the number CurrentCheckpoint + 1.
	/// </summary>
	public void UpdateCheckpoints()
	{
		Debug.Log ("Update checkpoints");
		if (Checkpoints == null)
		{
			return;
		}

		for (int i=0; i<Checkpoints.Length; i++)
		{
			Checkpoints[i].renderer.enabled = false;
			Debug.Log ("Checkpoint " + i + ") " + Checkpoints[i].transform.position.ToString());
			if (i == CurrentCheckpoint && FreeMode == false)
			{
				Checkpoints[i].renderer.enabled = true;
				TargetPos = Checkpoints[i].transform.position;
			}
		}
	}

	/// <summary>
	/// Setting MenuIndex to 1 makes OnGUI show the result menu and makes Update stop game time.
	/// </summary>
	public void FinalizeLevel()
	{
		// finalize only once, and not while a failure waits its delay
		if (MissionStatus != 0 || Failing) {
			return;
		}
		MenuIndex = 1;
		MissionStatus = 1;

		Debug.Log ("Finalizelevel - M: " + LastMission);

		// Unlock next level
		string RMKey = "Mission" + LastMission.ToString("00");
		string RLKey = "Mission" + LastMission.ToString("00") + "Level" + LastLevel.ToString("00");
		int MissionDef = PlayerPrefs.GetInt(RMKey, 1);

		Debug.Log ("LastLevel: " + LastLevel);
		Debug.Log ("ReachedLevel: " + MissionDef);
		Debug.Log ("MissionDef: " + RMKey);
		Debug.Log ("LevelDef: " + RLKey);

		// Save the results
		PlayerPrefs.SetInt (RLKey + "Gold", MissionCurrentValue);
		PlayerPrefs.SetInt (RLKey + "Time", TimeRemain);
		PlayerPrefs.SetInt (RLKey + "Health", (int)Health);

		Debug.Log ("Tries: " + Tries);
		Debug.Log ("Gold: " + MissionCurrentValue);
		Debug.Log ("Time: " + TimeRemain);
		Debug.Log ("Health: " + Health);

		// For example, 5 gold, 80 health and 30 s left give 5000 + 4000 + 6000 = 15000 points.
		int Points = MissionCurrentValue * 1000 + (int)Health * 50 + TimeRemain * 200;

		Debug.Log ("Points: " + Points);
		PlayerPrefs.SetInt (RLKey + "Points", Points);

		if (LastLevel+1 > MissionDef) {
			PlayerPrefs.SetInt(RMKey, LastLevel+1);
			Debug.Log ("SetTo: " + (LastLevel+1));
		}

	}

	/// <summary>
	/// WaitForSeconds counts scaled time. Failing stays true, so FinalizeLevel stays blocked
	/// afterwards too.
	/// </summary>
	IEnumerator FailLevelDelay (float delay) {
		Debug.Log ("Fail Wait");
		yield return new WaitForSeconds(delay);
		Debug.Log ("Fail Now");
		MenuIndex = 1;
		MissionStatus = 2;
		Debug.Log ("Faillevel - M: " + LastMission);
	}

	/// <summary>
	/// Failing is set at once, so further failures and finishes during the two-second delay are
	/// ignored. The message shows for 10 seconds.
	/// </summary>
	public void FailLevel(string Description, int BackToSavePoint)
	{
		if (MissionStatus != 0 || Failing) {
			return;
		}
		Failing = true;

		StartCoroutine (FailLevelDelay(2));

		MissionDescription = Description;
		MessageTime = GameTime + 10;
	}


	public void AddValue(int Value)
	{
		MissionCurrentValue = MissionCurrentValue + Value;

		Debug.Log ("MissionValue: " + MissionCurrentValue);
		// Finishes only when arrival isn't required and a positive requirement exists; a required
		// value of 0 never finishes here.
		if (FreeMode == false && RequiresArrivalAtFinishPoint == 0 && MissionRequiredValue > 0 && MissionCurrentValue >= MissionRequiredValue)
		{
			FinalizeLevel();
		}
	}

	public void SetSavePoint(Vector3 NewPoint)
	{
		LastSavePoint = NewPoint;
		Debug.Log ("Save point is set to " + NewPoint.ToString() + "!");
	}

	private void OnPauseGame()
	{
		paused = true;
	}

	private void OnResumeGame()
	{
		paused = false;
	}

	/// <summary>
	/// Hits count only outside free mode.
	/// </summary>
	public void AddHit(int Value)
	{
		if (FreeMode) {
			return;
		}
		MissionNegativeValue = MissionNegativeValue + Value;

		Debug.Log ("MissionNegativeValue: " + MissionNegativeValue);
		if (MissionNegativeValue >= MissionAllowedNegativeValue) {
			FailLevel("Too many negative hits", 0);
		}
	}


	public void SetLoadingTime (int Value)
	{
		LoadingTime = Value;
	}

	/// <summary>
	/// Enemy health goes down only for negative Value, scaled by DamageFactor.
	/// </summary>
	public void HitEnemy(float Value)
	{
		EnemyHealthX = EnemyHealthX + Value * DamageFactor;
		Debug.Log ("EnemyHealth: " + EnemyHealthX);
		if (EnemyHealthX <= 0) {
			EnemyHealthX = 0;
			if (FreeMode == false) {
				FinalizeLevel ();
			}
		}
	}

	/// <summary>
	/// Source 1 applies Value unscaled; any other source is scaled by DamageFactor. Messages appear
	/// only when a threshold is crossed. For example, a drop from 60 to 20 shows only the
	/// heavy-damage message.
	/// </summary>
	public void AddHealth(float Value, int Source)
	{
		if (IsHealthUsed == false || FreeMode) {
			return;
		}
		OldHealth = Health;
		if (Source == 1) {  // impactex
			Health = Health + Value;
		} else {
			Health = Health + Value * DamageFactor;  // car impact
		}
		Debug.Log ("Health: " + Health);

		if (OldHealth > 25 && Health <= 25) {
			MessageTime = GameTime + 2;
			MissionDescription = "Heavy damage\nHealth: " + Health.ToString("0") + "%";
		} else {
			if (OldHealth > 50 && Health <= 50) {
				MessageTime = GameTime + 2;
				MissionDescription = "Medium damage\nHealth: " + Health.ToString("0") + "%";
			}
		}
		if (Health <= 0 && IsHealthUsed == true) {
			Health = 0;
			FailLevel("Total damage", 0);
		}
	}


	/// <summary>
	/// Speed is the distance moved since the previous call divided by Time.deltaTime. The briefing
	/// hides by setting MessageTime to GameTime, and PlayerIsAlive keeps the sea sound and failure
	/// to one.
	/// </summary>
	public void UpdatePlayerPos(float x, float y, float z)
	{


		OldPlayerPos = PlayerPos;
		PlayerPos = new Vector3 (x, y, z);
		PlayerSpeed = Vector3.Magnitude (OldPlayerPos - PlayerPos) / Time.deltaTime;

		if (IsBriefingVisible && GameTime > 1 && PlayerSpeed >= BriefingOffSpeed) {
			Debug.Log("HIDE BRIEFING");
			IsBriefingVisible = false;
			MessageTime = GameTime;
		}

		if (y < SeaLevel) {
			if (PlayerIsAlive == 1) {
				
				PlayerIsAlive = 0;
				
				Debug.Log ("You sleep with fishes");
				if (Sound != null) {
					AudioSource.PlayClipAtPoint (Sound, Camera.main.transform.position);
				}
				FailLevel(TextBelowSeaLevel, 1);
			}
		}
	}

	public int GetMenuIndex()
	{
		return MenuIndex;
	}

	IEnumerator MyLoadLevel (float delay, string level) {
		Debug.Log ("Wait");
		yield return new WaitForSeconds(delay);
		Debug.Log ("Loadlevel");
		PlayerIsAlive = 1;
		Application.LoadLevel(level);
	}

	IEnumerator MyShowMenu (float delay, string level) {
		yield return new WaitForSeconds(delay);
		Time.timeScale = 0.0001F;
	}

	IEnumerator MyReload (float delay, string level) {
		yield return new WaitForSeconds(delay);
		PlayerIsAlive = 2;
		Application.LoadLevel(Application.loadedLevel);
		PlayerIsAlive = 1;
		Time.timeScale = 1;
	}

	public void DoSomething()
	{
		NegativeHits = NegativeHits + 1;
	}

	/// <summary>
	/// An open menu nearly freezes time with 0.0001 rather than 0 and mutes the sound. Closing it
	/// restores full speed and the volume from SoundStatus.
	/// </summary>
	public void UpdateMenu()
	{
		if (MenuIndex == 1) {
			Time.timeScale = 0.0001F;
			AudioListener.volume = 0.0f;
		} else {
			Time.timeScale = 1;
			if (SoundStatus == 0)
			{
				AudioListener.volume = 0.0f;
			}
			if (SoundStatus == 1)
			{
				AudioListener.volume = 1.0f;
			}
		}
	}

	
	/// <summary>
	/// Every 200 frames the average fps tunes the far clip distance. Below 30 fps it shrinks by
	/// 10%, above 40 it grows by 10%, and it is then clamped to 150..MaxVisibilityRange. For
	/// example, 400 at 25 fps becomes 360.
	/// </summary>
	void Update () {
		if (frames >= 200) {
			fps = accum/(frames > 0 ? frames : 1);
			
			// Frames with time nearly frozen give tiny fps values, so tuning requires timeScale
			// above 0.5.
			if (DoAutoDetect && Time.timeScale > 0.5f && CameraObject != null) {
				
				Debug.Log ("FPS Check: " + fps);
				if (fps < 30 && LocalRenderingDistance > 150) {
					LocalRenderingDistance = LocalRenderingDistance * 0.9f;
				}
				if (fps > 40 && LocalRenderingDistance < MaxVisibilityRange) {
					LocalRenderingDistance = LocalRenderingDistance * 1.1f;
				}
				if (LocalRenderingDistance < 150) {
					LocalRenderingDistance = 150;
				}
				if (LocalRenderingDistance > MaxVisibilityRange) {
					LocalRenderingDistance = MaxVisibilityRange;
				}
				
				// The distance is stored only when it changed, and then reused by the next Start.
				if (LocalRenderingDistance != CameraObject.camera.farClipPlane) {
					CameraObject.camera.farClipPlane = LocalRenderingDistance;
					Debug.Log ("FPS Check: " + fps + " Set dist to:" + LocalRenderingDistance.ToString("0") + "m");
					PlayerPrefs.SetFloat(RenDistKey, LocalRenderingDistance);
				}
				
			}

			
			accum = 0.0f;
			frames = 0;
		}
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		if (MenuIndex != 1) {
			GameTimeFloat = GameTimeFloat + Time.deltaTime;
		}
		GameTime = (int)GameTimeFloat;

		TimeRemain = (int)TimeLimit - GameTime;
		
		// Once TimeRemain reaches 0, FailLevel runs. Its guards ignore repeated calls in later
		// frames.
		if (MissionStatus == 0 && IsTimeLimited == 1 && TimeRemain <= 0 && FreeMode == false) {
			FailLevel("Time's up!", 0);
		}
		
		if (Checkpoints.Length > 0 && FreeMode == false) {
			
			OldTargetDistance = TargetDistance;
			// Height is zeroed, so only the horizontal distance counts.
			TargetDistance = Vector3.Distance (new Vector3 (PlayerPos.x, 0, PlayerPos.z), new Vector3 (TargetPos.x, 0, TargetPos.z));
			
			MainCameraObject = CameraObject;
			if (MainCameraObject == null) {
				Debug.Log ("Cannot Find Camera in this loop");
				return;
			}
			
			// Bearing to the target in degrees, relative to the camera yaw, wrapped into 0..360
			// and then shifted to -180..180.
			TargetAngle = Mathf.Atan2 (PlayerPos.z - TargetPos.z, 
			                      PlayerPos.x - TargetPos.x)
				* 180.0f / Mathf.PI + MainCameraObject.transform.eulerAngles.y - 90;
			
			if (TargetAngle > 360) {
				TargetAngle -= 360;
			}
			if (TargetAngle < 0) {
				TargetAngle += 360;
			}
			TargetAngle -= 180;
			
			if (LastCheckpoint > 0 && LastRequiresStop && PlayerSpeed < 1 && TargetDistance < TargetSize) {
				OnCheckpoint (LastCheckpoint, LastText, LastFunction, LastRequiresStop);
			}

			// Shown only when no other message is on screen.
			if (GameTime > MessageTime && OldTargetDistance > TargetWarningDistance && TargetDistance <= TargetWarningDistance) {
				MessageTime = GameTime + 2;
				MissionDescription = "Approaching target";
			}
			
		}
		// Escape toggles the menu only while the mission is in progress.
		if (MissionStatus == 0 &&  Input.GetKeyDown(KeyCode.Escape)) {
			if (MenuIndex == 0) { 
				MenuIndex = 1;
			} else {
				MenuIndex = 0;
			}
			UpdateMenu();
		}
		
	}



	/// <summary>
	/// Arguments are fractions of the screen size.
	/// </summary>
	Rect ScrRect (float x, float y, float wd, float ht)
	{
		return new Rect (x * Screen.width, y * Screen.height, wd * Screen.width, ht * Screen.height);
	}


	/// <summary>
	/// Status 3 draws the wait screen. Time scale is restored first because WaitForSeconds uses
	/// scaled time and would barely advance at 0.0001.
	/// </summary>
	IEnumerator ReplayNow () {
		MissionStatus = 3;
		Debug.Log ("Replay Wait");
		Time.timeScale = 1;
		yield return new WaitForSeconds(0.1f);
		PlayerIsAlive = 2;
		Debug.Log ("Replay Now");
		Application.LoadLevel(Application.loadedLevel);
		PlayerIsAlive = 1;
	}

	/// <summary>
	/// Picks the menu scene from the first six characters of the current scene name. If none of the
	/// five prefixes match, it loads "_MainMenu".
	/// </summary>
	IEnumerator MainMenuNow () {
		MissionStatus = 3;
		Debug.Log ("Menu Wait");
		Time.timeScale = 1;
		yield return new WaitForSeconds(0.1f);
		PlayerIsAlive = 2;
		Debug.Log ("Menu Now: " + Application.loadedLevelName.Substring (0, 5));
		string Prefix = string.Empty;

		if (Application.loadedLevelName.Substring (0, 6) == "Game01") {
			Prefix = "Game01";
		}

		if (Application.loadedLevelName.Substring (0, 6) == "Game02") {
			Prefix = "Game02";
		}

		if (Application.loadedLevelName.Substring (0, 6) == "Game03") {
			Prefix = "Game03";
		}

		if (Application.loadedLevelName.Substring (0, 6) == "Game04") {
			Prefix = "Game04";
		}

		if (Application.loadedLevelName.Substring (0, 6) == "Game05") {
			Prefix = "Game05";
		}

		Debug.Log ("LoadLevel:" + Prefix  + "_MainMenu");
		Application.LoadLevel(Prefix  + "_MainMenu");
		PlayerIsAlive = 1;
	}

	IEnumerator QuitNow () {
		MissionStatus = 4;
		Debug.Log ("Quit Wait");
		Time.timeScale = 1;
		yield return new WaitForSeconds(0.1f);
		Application.Quit();

	}

	/// <summary>
	/// Branches in order: wait screen, quit screen, then the HUD while MenuIndex is 0, then the
	/// menu. FinalizeLevel and failure set MenuIndex to 1, which brings up the result menu.
	/// </summary>
	void OnGUI ()
	{
		Rect FPSRect = ScrRect (0.54f, 0.95f, 0.35f, 0.2f);
		fps = accum/(frames > 0 ? frames : 1);

		if (frames > 2 && MissionStatus == 0 && MenuIndex == 0 && DisplayOptionFPS) {
			GUI.Label (new Rect (FPSRect.x + 100, FPSRect.y - 10, 80, 30), string.Empty + fps.ToString ("0") + " fps " + LocalRenderingDistance.ToString ("0") + "m", SmallControlTextStyle);
		}

		if (MissionStatus == 3) {
			// Waiting
			GUI.DrawTexture (new Rect (0, 0, Screen.width , Screen.height), texture, ScaleMode.StretchToFill, true);
			GUI.Label(new Rect(0, Screen.height * 0.35f, Screen.width, 80), "Please wait...", CenteredLabelStyle);
		}
		else if (MissionStatus == 4) {
			// Quitting
			GUI.DrawTexture (new Rect (0, 0, Screen.width , Screen.height), texture, ScaleMode.StretchToFill, true);
			GUI.Label(new Rect(0, Screen.height * 0.35f, Screen.width, 80), "Thank you for playing TempleDrive!", CenteredLabelStyle);
		}
		else if (MenuIndex == 0) {
			// A timed message replaces the counter rows until GameTime reaches MessageTime.
			if (GameTime < MessageTime)
			{
				GUI.Label (new Rect (Screen.width * 0.1f, 0, Screen.width * 0.8f, Screen.height), MissionDescription, CenteredLabelStyle);
			}
			else
			{
				int RowYCount =  Screen.height / 5 + 10;
				if (MissionAllowedNegativeValue > 0) {
					GUI.Label (new Rect (3, RowYCount, 300, 300), "Hits: " + MissionNegativeValue + "/" + MissionAllowedNegativeValue, BigTextStyle);
					RowYCount = RowYCount + FontOffset;
				}
				if (EnemyHealthX > 0) {
					GUI.Label (new Rect (3, RowYCount, 300, 300), "Enemy: " + EnemyHealthX.ToString("0") + "%", BigTextStyle);
					RowYCount = RowYCount + FontOffset;
				}

			}
		}else if (MenuIndex == 1 || MissionStatus == 1 || MissionStatus == 2) {
		

			GUI.DrawTexture (new Rect (0, 0, Screen.width , Screen.height), texture, ScaleMode.StretchToFill, true);

			float MenuSide = 0.125f;
			float plus = 0.0f;
			// Without Resume, outside status 0, the buttons shift left by an eighth of the width.
			// For example, Restart moves from 0.25 to 0.125.
			if (MissionStatus != 0) {

				plus = -0.25f/2.0f;
			}
			if (MissionStatus == 0 || MissionStatus == 2 || MissionStatus == 1) {
				if (MissionStatus == 1) {
					GUI.Label (new Rect (0, Screen.height * 0.12f, Screen.width, 50), "Mission " + LastMission + " Level  " + LastLevel + " completed!", CenteredLabelStyle);
				}
				if (MissionStatus == 2) {
					GUI.Label (new Rect (0, Screen.height * 0.12f, Screen.width, 50), "Mission " + LastMission + " Level  " + LastLevel + " failed!", CenteredLabelStyle);
				}
			
				if (MissionStatus == 0) {
					if (GUI.Button (new Rect (Screen.width * (0.0f - MenuSide * 0), Screen.height * (0.38f - MenuSide), Screen.width * 2 * MenuSide, Screen.width * 2 * MenuSide), 
				                "Resume", 	MenuButtonStyle
				                )) {
						MenuIndex = 0;
						UpdateMenu ();
					}
				}
			
				if (GUI.Button (new Rect (Screen.width * (0.25f - MenuSide * 0 + plus), Screen.height *  (0.38f - MenuSide), Screen.width * 2 * MenuSide, Screen.width * 2 * MenuSide), 
				                "Restart", MenuButtonStyle
				
				                )) {
					PlayerIsAlive = 2;
					StartCoroutine (ReplayNow ());
				}
			
				// "Next" and "Menu" both load the menu scene; only the label differs.
				string NextText = "Menu";
				if (MissionStatus == 1) {
					NextText = "Next";
				}

				if (GUI.Button (new Rect (Screen.width * (0.50f - MenuSide * 0 + plus), Screen.height *  (0.38f - MenuSide), Screen.width * 2 * MenuSide, Screen.width * 2 * MenuSide), 
				                NextText, MenuButtonStyle
				                )) {
					PlayerIsAlive = 2;
					AudioListener.volume = 0.0f;
					StartCoroutine (MainMenuNow ());
				}

				if (GUI.Button (new Rect (Screen.width * (0.75f - MenuSide * 0 + plus), Screen.height *  (0.38f - MenuSide), Screen.width * 2 * MenuSide, Screen.width * 2 * MenuSide), 
				                "Quit", MenuButtonStyle
				                )) {
					Time.timeScale = 1;
					AudioListener.volume = 0.0f;
					StartCoroutine (QuitNow ());
				}
			}
		}
	}
}
