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
			RaycastHit hitan;
			hitan = new RaycastHit();
			int poz;
			poz = 0;
			// for each touch
			int i;
			for (i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).phase.Equals(TouchPhase.Began)) {
					Ray tray = Camera.main.ScreenPointToRay(Input.GetTouch(i).position);
					if (poz == 0)
					if (Physics.Raycast(tray, out hitan)) {
						TimeSpan t;
						t = DateTime.Now - TouchControl.LastTouch;		// min 1/50sec
						if (hitan.transform.gameObject == this.gameObject && t.TotalMilliseconds > 50) {
							renderer.material.color = Color.white;
							poz = 1;
							TouchControl.LastTouch = DateTime.Now;
							// send message to other objects (vehicle triggers)
							hitan.transform.gameObject.SendMessage("OnMouseDown");
							break;
						}
					}
				}
			}
		}
	}
}
