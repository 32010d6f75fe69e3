/*
 * Sits on "Camera Main". NextCamera moves the camera to the next of its views, cycling: the camera
 * is parented to that view with zero local position and rotation, so it follows what carries it.
 */
using UnityEngine;

public class CarCamerasController : MonoBehaviour {
	public Transform[] Views;

	private int CurrentView;

	public void NextCamera() {
		CurrentView = (CurrentView + 1) % Views.Length;
		transform.parent = Views[CurrentView];
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}
}
