using System;
using UnityEngine;
using System.Xml.Serialization;
using Object = UnityEngine.Object;


public class TriggerEnter : MonoBehaviour {
	public int Step = 0;
	public int Function = 0;
	public float AllowedRadius = 1f;			// tested radius how much is vehicle and node close 
	public float MinSpeed = 1f;					// how fast it has to be 
	public string Text = string.Empty;			// message to print after reaching this node
	public bool RequiresStop = true;

	public AudioClip Sound;
	public bool SoundPlayed = false;
	public GameObject maingo;

	private float LastDist = 10000f;


	public static int FramesInCorrectPosition = 0;
	public static float PlayerCarSpeed = 0;
	public static float PlayerCarSpeed2 = 0;
	public float VehicleCentarMassOffset = 0;

	public Material RedMaterial;
	public Material GreenMaterial;

	private TriggerEnter trig;

	private Collider LastCollider;
	// Use this for initialization
	void Start () {
		maingo = GameObject.Find( "_World" );
		
		SoundPlayed = false;
		trig = GetComponent<TriggerEnter>();
		renderer.sharedMaterial = trig.RedMaterial;
	}

	public int GetBeros()
	{
		return 3;
	}

	// Update is called once per frame
	void Update () {
		PlayerCarSpeed2 = 500f;									// default value - bad car ?

		if (LastCollider != null) {
				// test switching based on speed
				float d = Vector3.Distance(new Vector3(LastCollider.transform.position.x + (VehicleCentarMassOffset * LastCollider.transform.forward.x), 0.0f, LastCollider.transform.position.z + (VehicleCentarMassOffset * LastCollider.transform.forward.z)), new Vector3(this.transform.position.x, 0.0f, this.transform.position.z));
				float n = Mathf.Abs(LastDist-d)/Time.deltaTime;
				float a1 = Mathf.Abs(Mathf.DeltaAngle(LastCollider.transform.rotation.eulerAngles.y, this.transform.rotation.eulerAngles.y));
				if (d < AllowedRadius && n < 1f) {
					if (a1 < 15.0f) {
						FramesInCorrectPosition++;
						renderer.sharedMaterial = trig.GreenMaterial;
					} else if (a1 > 135.0f && maingo != null) {
						maingo.GetComponent<MissionControl>().MissionDescription = "Turn around";
					}
				} else {
					renderer.sharedMaterial = trig.RedMaterial;
					FramesInCorrectPosition = 0;
				}
				// five matching frames
				if (FramesInCorrectPosition >= 5) {
					GameObject MissionControlContainer = GameObject.Find( "_World" );
					MissionControl MC;
					MC = MissionControlContainer.GetComponent<MissionControl>();
					 
					renderer.sharedMaterial = trig.GreenMaterial;
				
					Debug.Log("Arrived at "+LastCollider.tag+ " "+LastCollider.name + " ("+MC.PlayerSpeed.ToString()+"/"+MinSpeed.ToString()+")");
					if (MC.PlayerSpeed < MinSpeed)
				{				
					// allow last node centre OR some main collider - for cars
					if (LastCollider.name == "Collider Base" || LastCollider.tag == "Player" || LastCollider.name == "bodyMain") 
					{
						if (Sound != null && !SoundPlayed) AudioSource.PlayClipAtPoint(Sound, Camera.main.transform.position);
						SoundPlayed = true;
						
						// indicate to node on mission that event has been invoked (mission0 and mission2 are based on nodes) :(
						Debug.Log("Trigger event OnCheckpoint("+Step+")");

						// on checkpoint with text
						MC.OnCheckpoint(Step, Text, Function, RequiresStop);	// go to mission0 script method for respond to method OnCheckpoint

					}
				}
			}
			LastDist = d;
		}
	}
	
	// collission with trigger
	void OnTriggerEnter (Collider other)
	{
		Debug.Log("TriggerX: "+other.name+" "+other.transform.rotation.eulerAngles.z+ " "+other.transform.position.z);

		if (other.name == "Collider Base" || other.name == "MainBody" || other.name == "bodyMain" || other.name == "Box") {
			LastCollider = other;
		}
	}

	// leaving collider
	void OnTriggerExit (Collider other)
	{
		if (other.name == "Collider Base" || other.name == "MainBody" ||other.name == "bodyMain" || other.name == "Box") {
			GameObject MissionControlContainer = GameObject.Find( "_World" );
			MissionControl MC;
			MC = MissionControlContainer.GetComponent<MissionControl>();

			renderer.sharedMaterial = trig.RedMaterial;
			LastCollider = null;
		}
	}
}
