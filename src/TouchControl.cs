/*
 * Lets a touch select this object: for each touch that begins this frame a ray is cast from the
 * main camera, and a hit on this object turns it white and sends it OnMouseDown. LastTouch is
 * static, so the 50 ms gap is shared by every TouchControl, and each instance handles at most one
 * hit per frame.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

public class TouchControl : MonoBehaviour {
	public AudioClip Sound;
	public static DateTime LastTouch = DateTime.MinValue;
	public float speed = 0.1f;
	
	void Update() {
		if(Input.touches.Length <= 0) {
		} else {	        
			RaycastHit hit;
			hit = new RaycastHit();
			int touched;
			touched = 0;
			// for each touch
			int i;
			for (i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).phase.Equals(TouchPhase.Began)) {
					Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(i).position);
					if (touched == 0)
					if (Physics.Raycast(ray, out hit)) {
						TimeSpan t;
						t = DateTime.Now - TouchControl.LastTouch;		// min 1/50sec
						if (hit.transform.gameObject == this.gameObject && t.TotalMilliseconds > 50) {
							renderer.material.color = Color.white;
							touched = 1;
							TouchControl.LastTouch = DateTime.Now;
							// send message to other objects (vehicle triggers)
							hit.transform.gameObject.SendMessage("OnMouseDown");
							break;
						}
					}
				}
			}
		}
	}
}
