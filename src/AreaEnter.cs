/*
 * Reacts to objects entering this trigger zone and reports them to the MissionControl on the
 * "_World" object. A player entering (tagged Player, or named "Collider Base") reaches the finish
 * when Step is 0, or otherwise a checkpoint that is passed its Step, Text, Function and
 * RequiresStop. An Enemy entering fails the level unless the FreeMode preference is on.
 */
using UnityEngine;

public class AreaEnter : MonoBehaviour
{
    public int Step;
    public int Function;

    bool FreeMode;

    public string Text = string.Empty;
    public bool RequiresStop=true;

    // Use this for initialization
	void Start()
	{
		// FreeMode is read once at start, so changing the preference mid-level has no effect on
		// this zone.
		FreeMode=GetBool("FreeMode",false);
    }

    static bool GetBool(string name)
    {
        // Only a stored value of exactly 1 counts as true; 0, 2 or any other integer reads as
        // false.
        int value = PlayerPrefs.GetInt(name);
        if (value == 1)
        {
            return true;
        }
        return false;
    }

    static bool GetBool(string name, bool defaultValue)
    {
        // The default applies only when the key has never been stored, not when it holds 0.
        if (PlayerPrefs.HasKey(name))
        {
            return GetBool(name);
        }

        return defaultValue;
    }

    // Update is called once per frame
    void Update()
	{

    }

    void OnTriggerEnter(Collider other)
    {

        Debug.Log("Hit at "+other.tag + " "+other.name);

        if (other.name=="Collider Base" || other.tag == "Player")
        {
            if (Step == 0)
            {
                GameObject w = GameObject.Find("_World");
                MissionControl mc = w.GetComponent<MissionControl>();

                Debug.Log(mc.name);
                mc.ArrivedAtFinishPoint();
            }
            else
            {
                GameObject w = GameObject.Find("_World");
                MissionControl mc = w.GetComponent<MissionControl>();
                mc.OnCheckpoint(Step,Text,Function,RequiresStop);
            }
        }

        // Checked separately from the player branch, so one entry can report both a checkpoint and
        // a failure.
        if (other.tag == "Enemy" && !FreeMode)
        {

            GameObject w = GameObject.Find("_World");
            MissionControl mc = w.GetComponent<MissionControl>();
            Debug.Log("Enemy reached destination");
            mc.FailLevel("You didn't catch the criminals!",0);
        }
    }
}
