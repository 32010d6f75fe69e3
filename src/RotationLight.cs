/*
 * Pulses this object's uniform scale between minsize and maxsize while its renderer is visible,
 * and lets the H key toggle visibility when OnOffSwitch is set.
 */
using System;
using UnityEngine;

public class RotationLight : MonoBehaviour {
    public float minsize = 0.0f;
    private float sc = 0.1f;
    private float step = 0.1f;

    public float onoffspeed = 0.02f;
    public float maxsize = 1.0f;
    public float startsize = 1.0f;

    public Boolean OnOffSwitch = true;

    // Use this for initialization
    void Start() 
    {

        step = onoffspeed;
        sc = startsize;
    }

    // Update is called once per frame
    void Update()
    {
        if (OnOffSwitch)
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                renderer.enabled = !renderer.enabled;
            }
        }


        if (renderer.enabled)
        {
            // Scaling by 100 makes onoffspeed 0.02 a change of 2 per second; the reversal checks
            // run after the add, so sc can pass a bound by one step.
            sc = sc + step * Time.deltaTime * 100.0f;
            if (sc >= maxsize)
            {
                step = -onoffspeed;

            }

            if (sc <= minsize)
            {
                step = onoffspeed;
            }

            transform.localScale = new Vector3(sc, sc, sc);
        }


    }

}
