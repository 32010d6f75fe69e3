/*
 * Sends this object's position to the MissionControl on _World every frame through
 * UpdatePlayerPos.
 */
using UnityEngine;

public class ObjectToMissionControl : MonoBehaviour {
    private GameObject MainObject;
    private MissionControl MainMissionControl;
// Use this for initialization
	void Start () {
        MainObject = GameObject.Find("_World");
        // If _World is absent at Start, the reference stays null and Update never reports a
        // position.
        if (MainObject != null)
        {
            MainMissionControl = MainObject.GetComponent<MissionControl>();
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (MainMissionControl != null)
        {
            MainMissionControl.UpdatePlayerPos(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
        }
	}
}
