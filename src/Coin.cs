/*
 * Spinning coin pickup collected by a Player or Car through either a collision or a trigger. Its
 * static count is separate from BeverageBox's. When either enters its trigger, it plays its sound
 * at the entering collider and adds 1 to the mission value through MissionControl on "_World".
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
    public AudioClip Sound;

    public static int BoxesPickedUp = 0;
    // Use this for initialization
    void Start() { }

    // Update is called once per frame
    void Update()
    {
        // 100 degrees per second about the local X axis, independent of frame rate.
        transform.Rotate(100 * Time.deltaTime, 0, 0);
    }
    void OnCollisionEnter(Collision collision)
    {
        Debug.Log("Collision: " + collision.gameObject.tag);
        if (collision.gameObject.tag == "Player" || collision.gameObject.tag=="Car")
        {
            // The collision path only counts and destroys; it plays no sound and adds no mission
            // value.
            ++BoxesPickedUp;
            Debug.Log("Total boxes: " + BoxesPickedUp);
            Destroy(gameObject);
        }
    }
    void OnTriggerEnter(Collider other)
    {
        Debug.Log("Trigger: " + other.tag+" "+ other.transform.rotation.eulerAngles.z+ " " + other.transform.position.z.ToString());
        if (other.tag == "Player" || other.tag == "Car")
        {
            ++BoxesPickedUp;
            Debug.Log("Trigger Total boxes: " + BoxesPickedUp);
            Destroy(gameObject);
            // Played at the entering collider's position rather than at the camera.
            AudioSource.PlayClipAtPoint(Sound, other.transform.position);

            GameObject w = GameObject.Find("_World");
            MissionControl MC = w.GetComponent<MissionControl>();
            MC.AddValue(1);
        }


    }
}
