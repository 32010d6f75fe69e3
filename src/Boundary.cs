/*
 * The range that a Joystick's texture corner may move in, in screen pixels.
 */
using UnityEngine;

public class Boundary {
	public Vector2 min = Vector2.zero;
	public Vector2 max = Vector2.zero;
}
