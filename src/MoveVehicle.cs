/*
 * Drives a vehicle along the x axis and, once it falls 50 units behind the player position held by
 * MissionControl, moves it 150 units ahead of the player in alternating lanes.
 */
using UnityEngine;

public class MoveVehicle : MonoBehaviour {
	
    public float distanceTraveled;
    private MissionControl myMS;

	// Use this for initialization
	void Start () {
        GameObject player = GameObject.Find("_World");

        Debug.Log("Got player:" + player.name);

        myMS = player.GetComponent<MissionControl>();
	}
    /// <summary>
    /// Static, so every vehicle shares one counter: an even count sends the next recycled vehicle
    /// to z 247 and an odd count to z 253.
    /// </summary>
    private static int LastLane = 0;

	// Update is called once per frame
	void Update () {
        transform.Translate(15*Time.deltaTime, 0, 0);
        float PlayerX = myMS.PlayerPos.x;

        if (transform.position.x < (PlayerX - 50))
        {
            float myZ = 253;

            if (LastLane % 2 == 0)
            {
                myZ = 247;
            }
            transform.position = new Vector3(PlayerX + 150, transform.position.y, myZ);
            rigidbody.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
            LastLane++;
        }
	}
}
