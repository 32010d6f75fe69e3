/*
 * Marks a point that, when a Player or Car collider enters its trigger, is handed to
 * MissionControl as the save point before the object removes itself.
 */
using UnityEngine;


    public class Savepoint : MonoBehaviour {
        public static int PositionSet = 0;

        public static Vector3 Pos;


        /// <summary>
        /// A solid collision with a Player or Car destroys the point without saving it.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            Debug.Log("Collision: " + collision.gameObject.tag);
            if (collision.gameObject.tag == "Player" || collision.gameObject.tag == "Car")
            {
                Destroy(gameObject);
            }
        }
        void OnTriggerEnter(Collider other)
        {
            // Check if Car touched the save point
            Debug.Log("SavePoint: " + other.tag+" "+other.transform.rotation.eulerAngles.z+" "+other.transform.position.z.ToString());
            if (other.tag == "Player" ||other.tag == "Car")
            {
                Debug.Log("SavePoint::: ");
                GameObject player = GameObject.Find("_World");
                MissionControl myMS = player.GetComponent<MissionControl>();

                myMS.SetSavePoint(gameObject.transform.position);
                // Destroying it after saving means each save point is recorded at most once.
                Destroy(gameObject);
            }
        }
    }
