/*
 * Provides on-screen touch controls built on GUITextures. Each Joystick latches one finger that
 * lands on its texture or touch zone, turns that finger's motion into a position of -1 to 1 per
 * axis with dead zone and optional rescaling, and counts taps; a static list of all joysticks lets
 * the one that latches a finger release it from every other. Controls named guiMenu, guiTime and
 * guiCamera act when the finger lifts. OnGUI draws health and time dials and the cash figure from
 * the MissionControl found on "_World" in Start.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Both Unity callbacks are empty, so the component has no behaviour.
/// </summary>
public class InputInterface : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}

/// <summary>
/// Guarantees the GUITexture that Awake fetches and that Update moves and hit-tests.
/// </summary>
[RequireComponent(typeof(GUITexture))]
public class Joystick : MonoBehaviour
{
	/// <summary>
	/// When true the finger's offset from where it landed drives position; when false the texture
	/// itself follows the finger within its bounds.
	/// </summary>
	public bool touchPad;
	/// <summary>
	/// Only used in touch-pad mode: 15% alpha while held, 2.5% after Restart.
	/// </summary>
	public bool fadeGUI;
	/// <summary>
	/// Per-axis magnitude below which that axis reports 0.
	/// </summary>
	public Vector2 deadZone = Vector2.zero;
	public bool normalize;
	/// <summary>
	/// Taps counted within the current window; drops to 0 once the window lapses.
	/// </summary>
	public int tapCount = -1;

	private Rect touchZone;
	/// <summary>
	/// Seconds left for another tap to join the current multi-tap; counted down each Update.
	/// </summary>
	private float tapTimeWindow;
	/// <summary>
	/// Screen position where the latched finger landed; the origin for touch-pad output.
	/// </summary>
	private Vector2 fingerDownPos;
	private float firstDeltaTime;
	private GUITexture gui;
	/// <summary>
	/// Rest rectangle in screen pixels once Awake folds the transform position into it; Restart
	/// returns the texture here.
	/// </summary>
	private Rect defaultRect;
    private Rect rect;
    /// <summary>
    /// -1 means no finger is latched.
    /// </summary>
    private int lastFingerId = -1;
	/// <summary>
	/// Half the texture size, subtracted from the touch so the texture centres on the finger.
	/// </summary>
	private Vector2 guiTouchOffset;
	private Vector2 guiCenter;
	/// <summary>
	/// Allowed range for the texture's lower-left corner: half a width or height either side of its
	/// rest position.
	/// </summary>
	private Boundary guiBoundary = new Boundary();

    /// <summary>
    /// Last dial rotation in degrees, written by OnGUI.
    /// </summary>
    public float angle;
    public Texture2D texture;

    /// <summary>
    /// 1 draws the health dial, 2 the time dial, 3 the cash label; any other value draws nothing.
    /// </summary>
    public int ControlMode;
    public GUIStyle MyTextStyle,MySmallTextStyle;

	/// <summary>
	/// isFingerDown as it stood at the end of the last Update.
	/// </summary>
	public bool wasFingerDown;

	private static string joysticksTag = "joystick";

	// constant defining the maximum amount of time between timestamps for which consecutive taps are
	// considered a single multi-tap.  I use 300 milli-seconds based on the Android ViewConfiguration.DOUBLE_TAP_TIMEOUT
	// property value.
	private static float tapTimeDelta = 0.3f;

	public bool isFingerDown
	{
		get
		{
			return (lastFingerId != -1);
		}
	}
	/// <summary>
	/// Write-only: when another joystick latches the finger this one holds, this one restarts, so
	/// one finger drives one control.
	/// </summary>
	public int latchedFinger
	{
		set
		{
			if (lastFingerId == value)
				Restart();
		}
	}
	/// <summary>
	/// Each axis runs from -1 to 1, after dead-zone handling.
	/// </summary>
	public Vector2 position
	{
		get;
		private set;
	}

	static List<Joystick> joysticks;					// A list of all Joystick objects (built in Awake())
	static bool enumeratedJoysticks = false;        // flag to specify that joystick list is built and ready to use

    // Start is called just before any of the update methods is called the first time.
    public GameObject World;
    public MissionControl myMS;
    
	/// <summary>
	/// If "_World" is missing, myMS stays unset and the text styles keep their inspector values.
	/// </summary>
	void Start()
	{
        World = GameObject.Find("_World");
        
        if ( World != null)
        {
            myMS = World.GetComponent<MissionControl>();
            MyTextStyle = myMS.ControlTextStyle;
            MySmallTextStyle = myMS.SmallControlTextStyle;
        }
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset; the tag is what
    /// Awake's FindGameObjectsWithTag looks for, and rethrowing keeps an undefined tag visible.
    /// </summary>
    void Reset()
	{
		// ensure the attached game object (guiTexture) has the propper tag assigned
		try
		{
			this.gameObject.tag = joysticksTag;
		}
		catch ( System.Exception )
		{
			Debug.LogError ("The \"" + joysticksTag + "\" tag has not yet been defined in the Tag Manager.");
			throw;
		}
	}

	// A reloaded scene destroys its joysticks; the list keeps only the live ones.
	void OnDestroy()
	{
		if (joysticks != null)
			joysticks.Remove(this);
	}

    // Is called when the script instance is being loaded.
    void Awake()
	{
		// get reference to the guiTexture component (MonoBehavior)
		gui = this.GetComponent<GUITexture>();
		// A control without a texture deactivates itself and skips the list and layout setup.
		if (gui.texture == null)
		{
			Debug.LogError("Joystick object requires a valid texture!");
			this.gameObject.active = false;
			return;
		}

		// initialize the joystick list if it has not yet been done
		if (!enumeratedJoysticks)
		{
			// The first Joystick to wake builds the list for all of them; every object with the
			// joystick tag must carry a Joystick component, or an exception is logged and
			// rethrown.
			try
			{
				GameObject[] rawJoysticks = GameObject.FindGameObjectsWithTag(joysticksTag);
				joysticks = new List<Joystick> (rawJoysticks.Length);
				for (int i = 0; i < rawJoysticks.Length; ++i)
				{
					// Get the joystick component from the current game object.
					Joystick joystickComponent = rawJoysticks [i].GetComponent<Joystick> ();
					if (joystickComponent == null)
					{
						// Found a game object without a Joystick component.
						throw new System.NullReferenceException ("Joystick gameObject found without a suitable Joystick component.");
					}
					joysticks.Add (joystickComponent);
				}
				enumeratedJoysticks = true;
			}
			catch (System.Exception exception)
			{
				Debug.LogError ("Error collecting Joystick objects: " + exception.Message );
				throw;
			}
		}
		else if (!joysticks.Contains (this))
		{
			joysticks.Add (this);
		}

		// Store the default rectangle for recovery from a restart
		defaultRect = gui.pixelInset;

		// GUITexture transform positions are in 0..1 screen units; at x = 0.1 on an 800-pixel-wide
		// screen this adds 80 pixels.
		defaultRect.x += transform.position.x * Screen.width;
		defaultRect.y += transform.position.y * Screen.height;

		// With the offset moved into pixelInset, a zeroed transform lets pixelInset alone place
		// the texture.
		transform.position = new Vector3(0, 0, transform.position.z);

		// compute various useful positional metrics
		if (touchPad)
		{
			// The finger touch zone is the entire size of the joystick bitmap rectangle.
			touchZone = defaultRect;
		}
		else
		{
			// For a 100-pixel-wide texture at x = 50: offset 50, centre 100, corner limits 0 to
			// 100.
			guiTouchOffset.x = defaultRect.width * 0.5f;	// cached to optimize perf in Update() function
			guiTouchOffset.y = defaultRect.height * 0.5f;	// cached to optimize perf in Update() function
			guiCenter.x = defaultRect.x + guiTouchOffset.x;
			guiCenter.y = defaultRect.y + guiTouchOffset.y;

			// cached to optimize perf in Update() function - based on x, y screen limits (max and mins) from above
			guiBoundary.min.x = defaultRect.x - guiTouchOffset.x;
			guiBoundary.max.x = defaultRect.x + guiTouchOffset.x;
			guiBoundary.min.y = defaultRect.y - guiTouchOffset.y;
			guiBoundary.max.y = defaultRect.y + guiTouchOffset.y;
            rect.x = defaultRect.x;
            rect.y = Screen.height-defaultRect.y +100;
            rect.width = defaultRect.width;
            rect.height = defaultRect.height;
        }
	}

	public void Enable()
	{
		this.enabled = true;
	}

	public void Disable()
	{
		this.enabled = false;
	}

	/// <summary>
	/// Snaps the texture back, releases the finger and zeroes the output; runs whenever no finger
	/// touches the screen, when the latched finger lifts, or when another joystick takes the
	/// finger.
	/// </summary>
	public void Restart()
	{
		gui.pixelInset = defaultRect;
		lastFingerId = -1;
		position = Vector2.zero;
		fingerDownPos = Vector2.zero;

		if (touchPad && fadeGUI)
		{
			gui.color = new Color( gui.color.r, gui.color.g, gui.color.b,0.025f);
		}
	}

	void Update()
	{
		// A lapsed tap window resets tapCount to 0 every frame until a new tap opens another
		// window.
		int fingerCount = Input.touchCount;

		// See if finger tap window is still open
		if (tapTimeWindow > 0)
			tapTimeWindow -= Time.deltaTime;
		else
			tapCount = 0;

		if (fingerCount == 0)
		{
			Restart();
		}
		else
		{
			for (int i = 0; i < fingerCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				// Lower-left corner that would put the texture's centre under the finger.
				Vector2 guiTouchPos = touch.position - guiTouchOffset;

				bool shouldLatchFinger = false;
				// In touch-pad mode a finger outside touchZone can still latch through the texture
				// hit test.
				if (touchPad && touchZone.Contains(touch.position))
				{
					shouldLatchFinger = true;
				}
				else if (gui.HitTest (touch.position))
				{
					shouldLatchFinger = true;
				}

				if (shouldLatchFinger)
				{
					// True for any finger other than the latched one, so a new finger on this
					// control takes it over.
					if (lastFingerId == -1 || lastFingerId != touch.fingerId)
					{
						if (touchPad)
						{
							if (fadeGUI)
							{
								// change the alpha value to 15% opaque (i.e., 85% transparency)
								gui.color = new Color( gui.color.r, gui.color.g, gui.color.b, 15/100f);
							}
							lastFingerId = touch.fingerId;
							fingerDownPos = touch.position;
						}

						lastFingerId = touch.fingerId;

						// Accumulate taps if it is within the time window
						if (tapTimeWindow > 0)
							tapCount++;
						else
						{
							// Opens a window of tapTimeDelta, 0.3 seconds.
							tapCount = 1;
							tapTimeWindow = tapTimeDelta;
						}

                        // latch the finger for this touch on all other joystick objects
						foreach (Joystick j in joysticks)
						{
							if (j == this)
								continue;

							// The setter restarts any other joystick that held this same finger.
							j.latchedFinger = touch.fingerId;
						}
					}
				}

                // This appears to be the 'func' of the joystick control
				if (lastFingerId == touch.fingerId)
				{
					// Override the tap count with what the iOS SDK reports.
					if (touch.tapCount > tapCount)
						tapCount = touch.tapCount;

					// A 200-pixel-wide touch zone with the finger 50 pixels right of its landing
					// point gives x = 50 / 100 = 0.5; 100 pixels or more gives 1.
					if (touchPad)
					{
                        // Handle finger movements based on touchpad rather than touch object
                        position = new Vector2(
                            Mathf.Clamp((touch.position.x - fingerDownPos.x) / (touchZone.width  / 2), -1, 1),
                            Mathf.Clamp((touch.position.y - fingerDownPos.y) / (touchZone.height / 2), -1, 1));
					}
					else
					{
                        // Handle finger movements based on guiTexture
                        gui.pixelInset = new Rect (
					        Mathf.Clamp(guiTouchPos.x, guiBoundary.min.x, guiBoundary.max.x),
					        Mathf.Clamp(guiTouchPos.y, guiBoundary.min.y, guiBoundary.max.y),
					        gui.pixelInset.width, gui.pixelInset.height);
					}
    
                    // Named controls act only when the finger lifts, so holding one triggers
                    // nothing.
                    if (touch.phase == TouchPhase.Ended)
                    {
                        if ( (this.name=="guiMenu") &&(myMS!=null))
                        {
                            myMS.MenuIndex=1;
                            myMS.UpdateMenu();
                        }

                        if (this.name == "guiTime")
                        {
                            // Reloads the scene currently running.
                            Application.LoadLevel(Application.loadedLevel);
                        }

                        if (this.name == "guiCamera")
                        {
                            GameObject go = GameObject.Find("Camera Main");
                            if (go!=null)
                            {
                                go.GetComponent<CarCamerasController>().NextCamera();
                            }
                            else
                            {
                                Debug.LogError("Main Cam not found");
                            }
                        }
                    }

					// A lifted or cancelled finger releases the control and returns it to rest.
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
						Restart();
				}
			}
		}

		// The output is the corner's offset from rest divided by half the size; with the example
		// above, a finger at x = 150 puts the corner at 100 and gives (100 + 50 - 100) / 50 = 1.
		if (!touchPad)
		{
            // Handle non-touchpad numeric position output
            position = new Vector2( 
				(gui.pixelInset.x + guiTouchOffset.x - guiCenter.x) / guiTouchOffset.x,
				(gui.pixelInset.y + guiTouchOffset.y - guiCenter.y) / guiTouchOffset.y);
		}

		float absoluteX = Mathf.Abs(position.x);
		float absoluteY = Mathf.Abs(position.y);
    
		// With deadZone.x = 0.2 and normalize on, x = 0.1 becomes 0 and x = 0.6 becomes (0.6 -
		// 0.2) / 0.8 = 0.5, so output still reaches 1 at full travel.
		if (absoluteX < deadZone.x)
		{
			// Report the joystick as being at the center if it is within the dead zone
			position = new Vector2( 0, position.y);
		}
		else if (normalize)
		{
			// Rescale the output after taking the dead zone into account
			position = new Vector2(
				Mathf.Sign(position.x) * (absoluteX - deadZone.x) / (1 - deadZone.x),
				position.y);
		}

		// absoluteY was taken before the x rescale, but that rescale leaves y unchanged.
		if (absoluteY < deadZone.y)
		{
			// Report the joystick as being at the center if it is within the dead zone
			position = new Vector2( position.x, 0);
		}
		else if (normalize)
		{
			// Rescale the output after taking the dead zone into account
			position = new Vector2(
				position.x,
				Mathf.Sign(position.y) * (absoluteY - deadZone.y) / (1 - deadZone.y));
		}

		// Recorded after all touches are handled, so it reflects this frame's final latch state.
		wasFingerDown = isFingerDown;
	}


    
    void OnGUI()
    {
        if (texture == null || myMS == null)
        {
            return;
        }

        // Shifts the drawing up by the screen height less the texture height, relating the rest
        // rectangle to GUI coordinates.
        float Offset=Screen.height-defaultRect.height;
        // Draw the image.
        if (ControlMode==1)//Health
        {
            // Health 50 gives 180 degrees; the negative angle below turns the dial the opposite
            // way from the time dial.
            angle = 360*myMS.Health/100;
            // Save the current GUI matrix, since we're going to make changes to it. 
            Matrix4x4 matrixBackup = GUI.matrix;
    
            // Rotate around the pivot point. This will effect drawing that 
            // happens after this.
            GUIUtility.RotateAroundPivot( -angle, new Vector2(guiCenter.x,guiCenter.y-Offset)); 
    
            // Draw the image.
        GUI.DrawTexture(new Rect(defaultRect.x , defaultRect.y-Offset , defaultRect.width, defaultRect.height), texture); 
    
            // Restore the matrix, so that all the other GUI drawings aren't 
            // affected by the rotation. 
            GUI.matrix = matrixBackup;
        }
        else if (ControlMode==2) //Time
        {
            // GameTime 30 with TimeLimit 60 gives 180 degrees, a full turn when time runs out.
            angle = 360*myMS.GameTime/myMS.TimeLimit;
            Matrix4x4 matrixBackup = GUI.matrix;
            GUIUtility.RotateAroundPivot( angle, new Vector2(guiCenter.x,guiCenter.y-Offset)); 
                GUI.DrawTexture(new Rect(defaultRect.x, defaultRect.y-Offset , defaultRect.width, defaultRect.height), texture);
            GUI.matrix = matrixBackup;
            // Shows the seconds left with an "s" suffix, for example "30s".
            GUI.Label(new Rect(defaultRect.x ,defaultRect.height*.45f , defaultRect.width, defaultRect.height*.45f), (myMS.TimeLimit-myMS.GameTime)+"s",MySmallTextStyle);
        }
        else if (ControlMode==3) //Cash
        {
            // Shows the mission's current value as plain text.
            GUI.Label(new Rect(defaultRect.x  , 0 , defaultRect.width, defaultRect.height), myMS.MissionCurrentValue.ToString(),MyTextStyle);    
        }
            
   } // end of ongui

} // end of class joystick
