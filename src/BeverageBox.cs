/*
 * Pickup box that, when the player touches it, raises a shared count, plays its sound at the
 * camera, removes itself and adds 1 to the mission value through the MissionControl on "_World".
 */
using UnityEngine;

public class BeverageBox : MonoBehaviour
{
    public AudioClip Sound;

    /// <summary>
    /// Shared by every box in the game.
    /// </summary>
    public static int BoxesPickedUp = 0;
    // Use this for initialization
    void Start() { }

    // Update is called once per frame
    void Update() { }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            ++BoxesPickedUp;
            Debug.Log("Total boxes: " + BoxesPickedUp);
            AudioSource.PlayClipAtPoint(Sound, Camera.main.transform.position);
            // Unity destroys the object at the end of the frame, so the lines after this still
            // run.
            Destroy(gameObject);
            GameObject w = GameObject.Find("_World");
            Debug.Log("Got:" + w.name );
            MissionControl MC = w.GetComponent<MissionControl>();
            MC.AddValue(1);
        }
    }

}
