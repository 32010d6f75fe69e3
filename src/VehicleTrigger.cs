/*
 * A vehicle's driving state, which TileGenerator reads and writes: Mode 0 for traffic, IsPlayer 1
 * on the player's car, Status 1 driven by spline and 2 by physics, the current Action and Speed,
 * the car's sizes and mass, and its wheels, shown only under physics.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleTrigger : MonoBehaviour {
	public int Mode;
	public int IsPlayer;
	public int Status;
	public int Crashed;
	public int Drive;
	public int Action;

	public float VehicleLength;
	public float HalfLength;
	public float Speed;
	public float MaxSpeed;
	public float Mass;

	public Vector3 LastPos;
	public List<GameObject> Wheels = new List<GameObject>();
	public bool WheelsVisible;
}
