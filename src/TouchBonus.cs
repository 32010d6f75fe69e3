/*
 * On the first collision with an object tagged Player, plays the sound at the camera and adds 1 to
 * the MissionControl on the _World object; IsHitted blocks any later award.
 */
using UnityEngine;
using System.Xml.Serialization;

public class TouchBonus : MonoBehaviour {
	public AudioClip Sound;
	int IsHitted;

	void OnCollisionEnter(Collision collision) {
		if(collision.gameObject.tag == "Player" && IsHitted == 0) {
			IsHitted = 1;
			AudioSource.PlayClipAtPoint( Sound, Camera.main.transform.position);
   			GameObject MissionControlContainer = GameObject.Find( "_World" );
			MissionControl MC;
			Debug.Log("Got:"+MissionControlContainer.name);
			MC = MissionControlContainer.GetComponent<MissionControl>();
			MC.AddValue(1);
		}
		
	}
}
