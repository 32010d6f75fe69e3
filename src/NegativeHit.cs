/*
 * Reports one hit to MissionControl the first time an object tagged Player collides with this
 * object.
 */
using UnityEngine;

public class NegativeHit : MonoBehaviour {
    public AudioClip Sound;
    public static GUISkin skin;
    private int IsHitted;

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            GameObject player = GameObject.Find("_World");
            MissionControl myMS = player.GetComponent<MissionControl>();

            // IsHitted starts at 0 and is set to 1 here, so later collisions add no further hits.
            if (IsHitted == 0)
            {
                IsHitted = 1;
                myMS.AddHit(1);
                Debug.Log("Add hit");
            }
        }
    }
}
