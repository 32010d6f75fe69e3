using UnityEngine;

public class MyPlatform : MonoBehaviour {

    public static int PlayerIsAlive = 1;

    public AudioClip Sound;

	// Use this for initialization
	void Start () {
        Debug.Log("Start my platform-------------------------");
        PlayerIsAlive = 1;
	}
	
	// Update is called once per frame
	void Update () {
        transform.position += new Vector3(-0.02f, 0, 0);
	}
}
