/*
 * Ends the level when a Player or Car enters this trigger, calling MissionControl.FinalizeLevel on
 * "_World" and then destroying the trigger so it fires once.
 */
using UnityEngine;

public class FinalizeLevel : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        Debug.Log("FinalizeLevel: " + other.tag+" "+ other.transform.rotation.eulerAngles.z+ " " + other.transform.position.z.ToString());
        if (other.tag == "Player" || other.tag == "Car")
        {
            Debug.Log("FinalizeLevel::: ");
            GameObject w = GameObject.Find("_World");
           
            MissionControl MC = w.GetComponent<MissionControl>();
            MC.FinalizeLevel();
            Destroy(gameObject);
        }
    }
}
