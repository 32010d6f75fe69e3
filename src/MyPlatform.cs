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
        transform.position += new Vector3(-1.2f * Time.deltaTime, 0, 0);   // 0.02 a frame at 60 frames a second
	}
}
