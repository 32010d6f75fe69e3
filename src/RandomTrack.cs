/*
 * Holds inspector settings for mode, seed and height; its Start does nothing.
 */
using UnityEngine;

public class RandomTrack : MonoBehaviour {
    public int Mode = 0;
    public int RandomSeed=1;

    public float HeightStart=50f;
    public float HeightDeviation = 5f;

	// Use this for initialization
	void Start () {
	
	}

}
