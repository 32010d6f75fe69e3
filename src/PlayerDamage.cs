/*
 * Turns collisions of a Car-tagged object into MissionControl health loss scaled by impact speed,
 * with device vibration controlled by a preference read once at Start.
 */
using UnityEngine;

public class PlayerDamage : MonoBehaviour {
    public AudioClip Sound;

    bool OptionVibrate;

    /// <summary>
    /// Only a stored value of exactly 1 counts as true; 0, 2 or any other number is false.
    /// </summary>
    private static bool GetBool(string name)
    {
        var value = PlayerPrefs.GetInt(name);
        if (value == 1)
        {
            return true;
        }
        return false;
    }

    private static bool GetBool(string name, bool defaultValue)
    {
        if (PlayerPrefs.HasKey(name))
        {
            return GetBool(name);
        }
        return defaultValue;
    }

    // Use this for initialization
    void Start()
    {
        OptionVibrate = GetBool("OptionVibrate", false);
        Debug.Log("Player damage - Option vibrate: "+OptionVibrate);

    }
	
    void OnCollisionEnter(Collision collision)
    {
        // The tag tested is this object's own, not the other collider's.
        if (gameObject.tag == "Car")
        {
            GameObject world = GameObject.Find("_World");

            if (world == null)
            {
                return;
            }

            MissionControl myMS = world.GetComponent<MissionControl>();


            int myPenalty = 0;
            // Any contact point sets the penalty; with zero contacts nothing happens.
            for (int ci = 0; ci < collision.contacts.Length; ci++)
            {
                myPenalty = 1;
            }

            
            if (myPenalty == 1)
            {
                // Health drops by the impact speed: a relative velocity of 12 units per second
                // passes -12.
                myMS.AddHealth(-collision.relativeVelocity.magnitude, 0);

                if (OptionVibrate)
                {
                    Handheld.Vibrate();
                }

            }
            else if (myPenalty == 2)
            {
                myMS.HitEnemy(-collision.relativeVelocity.magnitude*6);
            }
        }
    }
}
