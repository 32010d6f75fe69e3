/*
 * Drives the non-player traffic along a road node graph held by a RoadManager. StartManager spawns
 * vehicle prefabs, builds the Cars list with the player first, pairs each car with its
 * VehicleTrigger by index and scatters the other cars onto road nodes near the player. Each Update
 * runs a shared traffic light clock, then for every non-player car it probes for cars ahead to
 * choose a speed action, and switches the car between scripted kinematic motion and a rigidbody
 * depending on its distance to the player. It then advances the car's node window when its spline
 * parameter passes 1 and moves it with Spline6. All per-car state lives in parallel arrays indexed
 * like Cars.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using System.Xml.Serialization;

#pragma warning disable 168

public class TileGenerator : MonoBehaviour {
	private int Frames = 0;
	public List<GameObject> Cars = new List<GameObject>();		// list of driving vehicles - used by patrol
	public int VehicleCount = 20;

	/// <summary>
	/// Four-node window per car: the spline runs from lasttarget to target, and prevtarget and
	/// nexttarget shape the tangents. These arrays hold 100 entries, so Cars must not grow beyond
	/// that count.
	/// </summary>
	public Vector3[] target = new Vector3[100];
	public Vector3[] prevtarget = new Vector3[100];
	public Vector3[] lasttarget = new Vector3[100];
	public Vector3[] nexttarget = new Vector3[100];
	/// <summary>
	/// Spline parameter of each car within its current lasttarget-to-target segment; a value above
	/// 1 makes Update advance to the next node and keep the remainder.
	/// </summary>
	public float[] t = new float[100];

	/// <summary>
	/// Road node index of each car's target, used to look up successors and to stop two cars from
	/// claiming the same node when placing one.
	/// </summary>
	public int[] PosIndex = new int[100];
	/// <summary>
	/// VehicleTrigger of each car at the same index as Cars, filled in StartManager.
	/// </summary>
	public VehicleTrigger[] VehicleData = new VehicleTrigger[100];

	/// <summary>
	/// Count of cars currently carrying a Rigidbody, raised when a car switches to physics and
	/// lowered when that body is destroyed.
	/// </summary>
	private int RigidBodies = 0;
	/// <summary>
	/// Phase 0 to 3 of the shared traffic light clock, set every frame in Update.
	/// </summary>
	public int TrafficLightsSequence = 0;

	/// <summary>
	/// Evaluates car c on a cubic from p2 to p3 whose tangents come from p1 and p4, places and
	/// orients the car, and returns the advanced parameter. The control points are p2+(p3-p1)/6 and
	/// p3-(p4-p2)/6, so the curve passes through every node and joins the next segment smoothly.
	/// </summary>
	float Spline6( int c, int status, int steps, float speed, Vector3 p, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t) {
		float z;
		float az;
		float x, y;
		float x1, y1, z1;
		float x2, y2, z2;
		float dist;
		float deltatime;
		float rX, rY;
		double l;
		
		// Horizontal chord length p2 to p3, used below so that t advances by ground distance
		// rather than by a fixed fraction per frame.
		dist = Mathf.Sqrt((p3.x-p2.x)*(p3.x-p2.x)+(p3.z-p2.z)*(p3.z-p2.z));
		deltatime = Time.smoothDeltaTime;
		// A near-zero smoothed frame time is replaced by 0.01 so the velocity division in the
		// physics branch stays bounded.
		if (deltatime < 0.001f) deltatime = 0.01f;

		l = (1.0/6.0);

		double ax,bx,cx;
		double ay,by,cy;
		double az2,bz,cz;

		// Power-basis coefficients of that Bezier; ax reduces to (p3.x-p1.x)/2, the tangent at p2.
		ax=3*(p2.x + (p3.x-p1.x) * l - p2.x);
		bx=3*(p3.x - (p4.x-p2.x) * l - (p2.x + (p3.x-p1.x) * l)) - ax;
		cx = p3.x - p2.x - ax - bx;

		ay=3*(p2.y + (p3.y-p1.y) * l - p2.y);
		by=3*(p3.y - (p4.y-p2.y) * l - (p2.y + (p3.y-p1.y) * l)) - ay;
		cy = p3.y - p2.y - ay - by;

		az2=3*(p2.z + (p3.z-p1.z) * l - p2.z);
		bz=3*(p3.z - (p4.z-p2.z) * l - (p2.z + (p3.z-p1.z) * l)) - az2;
		cz = p3.z - p2.z - az2 - bz;
		   
		// Look-ahead parameter 0.2 further on; the vector from the point at t to this one gives
		// heading and slope.
		az=t+0.2f;
		   
		x = (float) (cx*t*t*t + bx*t*t + ax*t + p2.x);
		y = (float) (cy*t*t*t + by*t*t + ay*t + p2.y);
		z = (float) (cz*t*t*t + bz*t*t + az2*t + p2.z);
		x1 = (float) (cx*az*az*az + bx*az*az + ax*az + p2.x);
		y1 = (float) (cy*az*az*az + by*az*az + ay*az + p2.y);
		z1 = (float) (cz*az*az*az + bz*az*az + az2*az + p2.z);

		// Yaw in degrees with 0 along +z: a look-ahead straight along +z gives atan2 = 90 and rY =
		// 0, one along +x gives rY = 90.
		z2 = Mathf.Atan2(z1-z, x1-x);
		rY = -z2*180f/3.14159f+90f;

		rX = Vector2.Distance(new Vector2(x,z), new Vector2(x1, z1));
		z2 = y-y1;
		// Pitch from the height drop over the horizontal distance, positive when the road ahead is
		// lower, which tilts the nose down in Unity's Euler x.
		z2 = Mathf.Atan2(z2, rX) * 180f/3.14159f;

		// car by driven by physics
		if (status == 1) {
			// Kinematic mode has no rigidbody, so the transform is written directly.
			Cars[c].transform.position = new Vector3(x, y, z);
			Vector3 v = new Vector3(z2, rY, 0);
			Quaternion quaternion = Quaternion.Euler(v);
			Cars[c].transform.rotation = quaternion;
		}
		else if (status == 2) {
			Vector3 lastpos;
			Vector3 v1;
			Vector3 newPos;
			
			// Physics mode moves the body with MovePosition and MoveRotation, and sets its
			// velocity to the distance moved since the previous call divided by the frame time.
			lastpos = VehicleData[c].LastPos;
			newPos = new Vector3(x, y, z);
			v1 = (newPos - lastpos)/deltatime;

			Cars[c].rigidbody.MovePosition(newPos);
			
			Vector3 v = new Vector3(z2, rY, 0);
			Quaternion quaternion = Quaternion.Euler(v);
			Cars[c].rigidbody.MoveRotation(quaternion);
			Cars[c].rigidbody.velocity = v1;
		}
		// Stored in both modes, so a switch to physics computes its first velocity from the
		// current position.
		VehicleData[c].LastPos = new Vector3(x,y,z);
		// The advance scales with speed and frame time over the chord length: speed 20, frame 0.02
		// s, steps 1 and a 12 unit chord give 20*0.03*0.02*10/12 = 0.01 per frame.
		t = t + (speed * 0.03f * deltatime * ((float) steps)*10.0f / dist);	//instead constant speed use steps
		return (t);
	}
	private RoadManager WorldRoadManager=null;
	private MissionControl MissionManager=null;

	/// <summary>
	/// Must run before Update uses the managers or the car arrays. Vehicles are spawned first and
	/// Cars is cleared afterwards, so a spawned vehicle enters Cars only if the tag search below
	/// finds it.
	/// </summary>
	public void StartManager() {
		GameObject main;
		main = GameObject.Find("_Roads");
		if (main == null) 
			Debug.LogError("Cannot find Road object");

		WorldRoadManager = main.GetComponent<RoadManager>();
		if (WorldRoadManager == null)
			Debug.LogError("Cannot find Road component");

		Debug.Log(WorldRoadManager.PointsFrom.Count);

		// Prefabs cycle through ten names by i mod 10, so with VehicleCount 20 each type appears
		// twice; each one is placed 10 units further along z.
		for (int i = 0; i < VehicleCount; i++) {
			GameObject Car;
			string vehicle = "VehicleCopCar";
			int vehiclecount = 10;
			if (i % vehiclecount == 0) { vehicle = "VehicleCopCar"; }
			if (i % vehiclecount == 1) { vehicle = "VehicleCoupe"; }
			if (i % vehiclecount == 2) { vehicle = "VehicleIceCreamTruck"; }
			if (i % vehiclecount == 3) { vehicle = "VehicleJunkCar_B"; }
			if (i % vehiclecount == 4) { vehicle = "VehiclePickupTruck"; }
			if (i % vehiclecount == 5) { vehicle = "VehicleSaloon"; }
			if (i % vehiclecount == 6) { vehicle = "VehicleSUV"; }
			if (i % vehiclecount == 7) { vehicle = "VehicleTaxi"; }
			if (i % vehiclecount == 8) { vehicle = "VehicleSchoolBus"; }
			if (i % vehiclecount == 9) { vehicle = "VehicleCamper"; }
			
			Car = (GameObject)Instantiate(Resources.Load("Vehicles/" + vehicle), new Vector3(0, 0, i * 10), Quaternion.identity);
		}
		GameObject MainWorld = GameObject.Find("_World");
		if (MainWorld == null) Debug.LogError("Cannot find Main object");
		MissionManager = MainWorld.GetComponent<MissionControl>();


		// RANDOM MISSION STARTING POSITION - DEVELOPMENT AND DEBUGGING
		if (MissionManager.PlayerPos.x == 0 && MissionManager.PlayerPos.z == 0) {
			// A player position of zero in both x and z is treated as unset and replaced by a
			// fixed start point.
			MissionManager.PlayerPos = new Vector3(622, 0f, 145);
			Debug.Log("FFFFFFFFFFFFFFFIIIIIIIIIIIIIIIIIIIIIIIIIIIXXXXXXXXXXXXXXXXXX");
		}
		

		// find player
		Cars.Clear();
		// The player vehicle is looked up by one of four names and goes in at index 0, ahead of
		// all traffic.
		GameObject playercar = GameObject.Find("SportCoupeMobile");
		if (playercar == null) playercar = GameObject.Find("BusHybrid");
		if (playercar == null) playercar = GameObject.Find("BusBlue");
		if (playercar == null) playercar = GameObject.Find("Taxi");
		if (playercar != null) {
			Cars.Add(playercar);
			Debug.Log("#######"+playercar.name);
		} else {
			Debug.LogError("Cannot find player on scene");
		}
		
		// add vehicles
		GameObject[] GCs = GameObject.FindGameObjectsWithTag("GameController");
		int idx = 0;
		foreach (GameObject GC in GCs) {
			Cars.Add(GC);
			idx++;
		}
		
		// initial pickup of VehicleTigger scripts
		idx = 0;
		// Every car in Cars needs a VehicleTrigger, since later loops read VehicleData without
		// checking for null.
		while (idx < Cars.Count) {
			VehicleData[idx] = Cars[idx].GetComponent<VehicleTrigger>();
			idx++;
		}

		// initial random place for NPCs
		idx = 0;
		// Only Mode 0 cars are scattered, 30 to 180 units from the player; GetRandomPosition
		// itself skips the player.
		while (idx < Cars.Count) {
			if (VehicleData[idx].Mode == 0) {
				GetRandomPosition(idx, 30f, 180f);
			}
			idx++;
		}
	}
	
	/// <summary>
	/// Snaps car c onto the nearest road node, flattened to y = 0, and fills the neighbour slots
	/// with points one and two units off along x, so the four-node window holds distinct points.
	/// </summary>
	void GetNearPosition(int c) {
		float dist = 1000000;
		int newpos = -1;
		
		for (int i = 0; i < WorldRoadManager.PointsTo.Count; i++) {
			float d = Vector3.Distance(Cars[c].transform.position, WorldRoadManager.PointsFrom[i]);
			if (d < dist) {
				dist = d;
				newpos = i;
			}
		}
		
		if (newpos >= 0) {
			PosIndex[c] = newpos;
			target[c] = WorldRoadManager.PointsFrom[PosIndex[c]];
			Cars[c].transform.position = new Vector3(target[c].x, 0, target[c].z);
		} else {
			Debug.LogError("Cannot find nearest road node");
		}
		lasttarget[c] 	= new Vector3(target[c].x + 1, target[c].y, target[c].z);
		prevtarget[c] 	= new Vector3(target[c].x + 2, target[c].y, target[c].z);
		nexttarget[c] 	= new Vector3(target[c].x - 1, target[c].y, target[c].z);
	}

	// test at far distance - if pass, spawn object there
	void GetRandomPosition(int c, float rangefrom, float rangeto) {
		// Resets car c to kinematic mode and teleports it onto a free road node whose distance to
		// the player lies between rangefrom and rangeto; the player car is never moved.
		if (VehicleData[c].IsPlayer == 1) return;

		t[c] = 0.0f;
		VehicleData[c].Status = 1;
		VehicleData[c].Crashed = 0;
		// Collider off and rigidbody removed: the car restarts in Status 1 and regains physics
		// only when Update finds it within 35 units of the player.
		Cars[c].collider.enabled = false;
		Cars[c].layer = 8;
		// delete rigid body
		if (Cars[c].rigidbody != null) {
			RigidBodies--;
			Destroy(Cars[c].rigidbody);
			for (int i = 0; i < VehicleData[c].Wheels.Count; i++) {
				VehicleData[c].Wheels[i].renderer.enabled = false;
			}
			VehicleData[c].WheelsVisible = false;
		}
		
		int j = 0;
		// One attempt per road node at most; each failed attempt widens the upper bound by 10, so
		// starting from 30 to 180, ten failures leave 30 to 280.
		for (; j < WorldRoadManager.PointsTo.Count; j++) {
			int i;
			// Random.Range with ints excludes the maximum, so i runs from 1 to Count-1 and node 0
			// is never drawn as a start.
			i = UnityEngine.Random.Range(1,WorldRoadManager.PointsTo.Count);

			if (i < WorldRoadManager.PointsTo.Count) {
			} else {
				Debug.LogError("P prevelka")	;
			}			

			int nexti;
			int nexti2,nexti3;
			// NextPointIndex holds four successor slots per node; slot 0 is followed three times
			// to get the chain i, nexti, nexti2, nexti3 used as prev, last, target and next.
			nexti = WorldRoadManager.NextPointIndex[i*4];
			nexti2 = WorldRoadManager.NextPointIndex[nexti*4];
			nexti3 = WorldRoadManager.NextPointIndex[nexti2*4];
			float distance = Vector3.Distance(MissionManager.PlayerPos, WorldRoadManager.PointsFrom[nexti]);
			
			// Only the second node of the chain is tested against the player range.
			if (distance > rangefrom && distance < rangeto) {
				int OK = 1;
				Vector3 V;
				
				V = WorldRoadManager.PointsFrom[nexti];
				int idx = 0;
				
				// has to be further than given distance and ignore nodes which are already dedicated
				while (idx < Cars.Count) {
					// The spot is rejected if any other car is closer than both vehicle lengths
					// plus 6 units, or if any car, c included, already targets nexti or nexti2.
					float dd = Vector3.Distance(Cars[idx].transform.position, V);
					if (idx < 0 || idx >= Cars.Count || VehicleData[idx] == null) Debug.LogError("Invalid data for vehicle: "+idx);
					if (dd < VehicleData[idx].VehicleLength + VehicleData[c].VehicleLength + 6.0f && c != idx) OK = 0;
					if (PosIndex[idx] == nexti2) OK = 0;
					if (PosIndex[idx] == nexti) OK = 0;

					idx++;
				}

				if (OK == 1) {
					// The car starts at t = 0 between nexti and nexti2; the Spline6 call below,
					// with Status 1, sets its transform to lasttarget because the cubic starts at
					// p2, replacing the position written just before.
					PosIndex[c] = nexti2;
					t[c] = 0.0f;
					VehicleData[c].Drive = 1;
					VehicleData[c].Speed = VehicleData[c].MaxSpeed;
					VehicleData[c].Action = 1;
					target[c] = WorldRoadManager.PointsFrom[nexti2];
					Cars[c].transform.position = new Vector3(lasttarget[c].x, 0, lasttarget[c].z);
					lasttarget[c] = WorldRoadManager.PointsFrom[nexti];
					prevtarget[c] = WorldRoadManager.PointsFrom[i];
					nexttarget[c] = WorldRoadManager.PointsFrom[nexti3];
					t[c] = Spline6(c, VehicleData[c].Status, 1,
					               VehicleData[c].Speed, Cars[c].transform.position, prevtarget[c],
					               lasttarget[c], target[c], nexttarget[c], 
						t[c]);
					// j = 1000 marks success for the check after the loop.
					j = 1000;
					break;
				}
			}
			
			i = nexti;
			nexti = nexti2;
			nexti2 = nexti3;
			nexti3 = WorldRoadManager.NextPointIndex[nexti2*4];
			 
			rangeto = rangeto + 10f;		// broad the range
		}
		if (j < 1000) {
			Debug.LogError("Cannot find place for car "+c);
		}
	}
	
	/// <summary>
	/// Per frame: traffic light clock, then for each non-player car the teleport checks, collision
	/// probes, speed actions, physics switch, node advance and spline move, in that order.
	/// </summary>
	void Update () {
		int i;
		float dist_distance;
		
		Vector3 xpos1;
		Vector3 xpos2;
		
		Frames++;
		
		// traffic lights switching
		float time;
		// A 16 second cycle: phase 0 for 2 s, 1 for 6 s, 2 for 2 s, 3 for 6 s. At 21.5 s, 21 mod
		// 16 = 5 gives phase 1.
		time = Time.timeSinceLevelLoad;
		int timec;
		timec = ((int)time)%16;
		if (timec >=0 && timec < 2) TrafficLightsSequence = 0;
		if (timec >=2 && timec < 8) TrafficLightsSequence = 1;
		if (timec >=8 && timec < 10) TrafficLightsSequence = 2;
		if (timec >=10 && timec < 16) TrafficLightsSequence = 3;

		int CollisionState = 0;
		// main cycle for moving vehicles
		// player is not here. Physics is used instead of Spline
		for (i = 0; i < Cars.Count; i++) {
			if (VehicleData[i].IsPlayer == 0) {
				dist_distance = Vector3.Distance(MissionManager.PlayerPos, Cars[i].transform.position);
				
				if (VehicleData[i].Mode == 0) {
					// Round robin: each frame only the car with i = Frames mod Cars.Count is
					// checked against 260 units, so with 20 cars car 3 is checked on frames 3, 23,
					// 43 and so on.
					if (Frames % Cars.Count == i && dist_distance > 260) {		// be near map
						GetRandomPosition(i, 120f, 230f);	// try teleport to random 1-stay longer vehicles
					} else  
					if (dist_distance > 100.0f && VehicleData[i].Drive == 2) {		// too far (end of collision occured)
						GetRandomPosition(i, 120f, 230f);
					}
				}
				
				// distance measurement
				float carDistance;
				int j;
				j = 0;
				CollisionState = 0;
				xpos1 = Vector3.zero;
				xpos2 = Vector3.zero;

				// collision test
				// random test sometimes crashed if vehicles are too close
				float length1, length2;
				// Four probe points ahead of car i are moved into car j's local space and tested
				// against a box 2 units wide and twice j's half length long. The probes run from
				// far to near and over every j, so the last hit decides: 10 ahead gives 1, 5 ahead
				// gives 2, the points at x = ±1 just past the nose give 3.
				length1 = VehicleData[i].HalfLength;
				while (j < Cars.Count) {
					if (i != j) {
						length2 = VehicleData[j].HalfLength;
						// fast and precise, but not sure it works properly
						carDistance = Vector3.Distance(Cars[i].transform.position, Cars[j].transform.position);
						if (carDistance < 20.0f) {
							// front medium distance
							xpos1 = Cars[i].transform.TransformPoint(0.0f, 0.0f, length1+10.0f);
							xpos2 = Cars[j].transform.InverseTransformPoint(xpos1);
							if (xpos2.x > -1.0f && xpos2.x < 1.0f && xpos2.z > -length2 && xpos2.z < length2)
								CollisionState = 1;
							
							// close front
							xpos1 = Cars[i].transform.TransformPoint(0.0f, 0.0f, length1+5.0f);
							xpos2 = Cars[j].transform.InverseTransformPoint(xpos1);
							if (xpos2.x > -1.0f && xpos2.x < 1.0f && xpos2.z > -length2 && xpos2.z < length2)
								CollisionState = 2;
							
							// side sensors - test only closer nearest position
							xpos1 = Cars[i].transform.TransformPoint(-1.0f, 0.0f, length1+2.0f);
							xpos2 = Cars[j].transform.InverseTransformPoint(xpos1);
							if (xpos2.x > -1.0f && xpos2.x < 1.0f && xpos2.z > -length2 && xpos2.z < length2)
								CollisionState = 3;
							
							xpos1 = Cars[i].transform.TransformPoint(1.0f, 0.0f, length1+2.0f);
							xpos2 = Cars[j].transform.InverseTransformPoint(xpos1);
							if (xpos2.x > -1.0f && xpos2.x < 1.0f && xpos2.z > -length2 && xpos2.z < length2)
								CollisionState = 3;
						}
					}
					j++;
				}

				// Cars waiting at or leaving a traffic light (actions 10, 11, 12, 20, 21, 22) keep
				// their action; other cars brake softly for a far hit and hard for a near one.
				if (VehicleData[i].Action != 11 && VehicleData[i].Action != 12 && VehicleData[i].Action != 21 && VehicleData[i].Action != 22 && VehicleData[i].Action != 10 && VehicleData[i].Action != 20) {
					if (CollisionState == 1) VehicleData[i].Action = 3;
					if (CollisionState == 2) VehicleData[i].Action = 4;
				}
				// A side hit zeroes the speed at once instead of braking.
				if (CollisionState == 3) { 
					VehicleData[i].Speed = 0; 
					if (VehicleData[i].Action != 11 && VehicleData[i].Action != 12 && VehicleData[i].Action != 21 && VehicleData[i].Action != 22 && VehicleData[i].Action != 10 && VehicleData[i].Action != 20)
					VehicleData[i].Action = 0;
				}

				// A stopped car with Drive 0 or 1 and a clear path is restarted.
				if (VehicleData[i].Drive <= 1 && CollisionState == 0 && VehicleData[i].Action == 0 ) {
					VehicleData[i].Action = 2;
					VehicleData[i].Drive = 1;
				}

				
				// ACTIONS
				// ----------------
				// ACTION: normal start
				if (VehicleData[i].Action == 2) {
					// Normal start accelerates 20 per second up to MaxSpeed, then switches to run
					// (1).
					if (VehicleData[i].Speed < VehicleData[i].MaxSpeed)
						VehicleData[i].Speed += 20.0f*Time.deltaTime;
					if (VehicleData[i].Speed >= VehicleData[i].MaxSpeed) VehicleData[i].Action = 1;	// run
				}
				
				// ACTION: soft stop
				if (VehicleData[i].Action == 3) {
					// Soft stop brakes 80 per second; once the path is clear it returns to normal
					// start, which takes effect next frame because that block runs earlier.
					if (VehicleData[i].Speed > 0.0f) VehicleData[i].Speed -= 80.0f*Time.deltaTime;
					if (VehicleData[i].Speed <= 0.0f) {
						VehicleData[i].Action = 0;
						VehicleData[i].Speed = 0;
					}
					if (CollisionState == 0) VehicleData[i].Action = 2;		// start again
				}
				
				// ACTION: fast stop
				if (VehicleData[i].Action == 4) {
					// Fast stop brakes 160 per second and rests at 0 until the restart check above
					// finds the path clear.
					if (VehicleData[i].Speed > 0.0f) VehicleData[i].Speed -= 160.0f*Time.deltaTime;
					if (VehicleData[i].Speed <= 0.0f) {
						VehicleData[i].Action = 0;
						VehicleData[i].Speed = 0;
					}
				}
				
				// ACTION: normal stop
				if (VehicleData[i].Action == 5) {
					// Normal stop, set by node type 1001, brakes to zero and then changes to slow
					// start 6, which already runs this frame since its block follows.
					if (VehicleData[i].Speed > 0.0f) VehicleData[i].Speed -= 80.0f*Time.deltaTime;
					if (VehicleData[i].Speed <= 0.0f) {
						VehicleData[i].Action = 6;
						VehicleData[i].Speed = 0;
					}
				}				
				// ACTION: normal slow start (no smoke)
				if (VehicleData[i].Action == 6) {
					if (VehicleData[i].Speed < VehicleData[i].MaxSpeed) VehicleData[i].Speed += 10.0f*Time.deltaTime;
					if (VehicleData[i].Speed >= VehicleData[i].MaxSpeed) VehicleData[i].Action = 1;	// run
				}

				// ACTION: normal approach on traffic lights with road cross
				if (VehicleData[i].Action == 10) {
					// Waits while the phase is not 1, braking 80 per second, then restarts
					// normally. Action 11 does the same but restarts through slow start 12, while
					// 20 and 21 wait for phase 3 instead.
					if (VehicleData[i].Speed > 0.0f && TrafficLightsSequence != 1) {
						VehicleData[i].Speed -= 80.0f*Time.deltaTime;
						if (VehicleData[i].Speed <= 0) VehicleData[i].Speed = 0;
					}
					if (TrafficLightsSequence == 1) VehicleData[i].Action = 2;		// start again
				}

				// ACTION: normal approach on traffic lights with road left
				if (VehicleData[i].Action == 11) {
					if (VehicleData[i].Speed > 0.0f && TrafficLightsSequence != 1) {
						VehicleData[i].Speed -= 80.0f*Time.deltaTime;
						if (VehicleData[i].Speed <= 0) VehicleData[i].Speed = 0;
					}
					if (TrafficLightsSequence == 1) VehicleData[i].Action = 12;		// start again
				}

				// ACTION: normal start second phase with traffic lights
				if (VehicleData[i].Action == 12) {
					if (VehicleData[i].Speed < VehicleData[i].MaxSpeed)
						VehicleData[i].Speed += 10.0f*Time.deltaTime;
					if (VehicleData[i].Speed >= VehicleData[i].MaxSpeed) VehicleData[i].Action = 1;	// run
				}


				// ACTION: normal approach on traffic lights with left side
				if (VehicleData[i].Action == 20) {
					if (VehicleData[i].Speed > 0.0f && TrafficLightsSequence != 3) {
						VehicleData[i].Speed -= 80.0f*Time.deltaTime;
						if (VehicleData[i].Speed <= 0) VehicleData[i].Speed = 0;
					}
					if (TrafficLightsSequence == 3) VehicleData[i].Action = 2;		// start again
				}
				
				// ACTION: normal approach on traffic lights with road left
				if (VehicleData[i].Action == 21) {
					if (VehicleData[i].Speed > 0.0f && TrafficLightsSequence != 3) {
						VehicleData[i].Speed -= 80.0f*Time.deltaTime;
						if (VehicleData[i].Speed <= 0) VehicleData[i].Speed = 0;
					}
					if (TrafficLightsSequence == 3) VehicleData[i].Action = 22;		// start again
				}

				// ACTION: normal TRAFFIC LIGHTS
				if (VehicleData[i].Action == 22) {
					if (VehicleData[i].Speed < VehicleData[i].MaxSpeed)
						VehicleData[i].Speed += 10.0f*Time.deltaTime;
					if (VehicleData[i].Speed >= VehicleData[i].MaxSpeed) VehicleData[i].Action = 1;	// run
				}


				// SWITCH PHYSICS ON/OFF
				// -------------
				// if some car far from player
				// choose closer movement with phys(0.5) and temporarily move phys off
				// with range -100 it looks like there are some collisions on distance 75-70 - moving to kinematic which can destroy (some vehicles)
				if (VehicleData[i].Status == 1) {
					// Status 1 cars within 35 units get a gravity-free Rigidbody with the car's
					// mass and a solid enabled collider; Status 2 cars beyond 45 lose it again.
					// The 10 unit gap stops a car near one boundary from switching every frame.
					if (dist_distance < 35.0f) {
						VehicleData[i].Status = 2;	// kinematic to phys
						RigidBodies++;
						Cars[i].collider.isTrigger = false;
						Rigidbody rb = Cars[i].AddComponent<Rigidbody>();
						rb.mass = VehicleData[i].Mass;
						rb.isKinematic = false;
						rb.drag = 0.0f;
						rb.useGravity = false;
						Cars[i].layer = 8;
						Cars[i].collider.enabled = true;
						for (int a = 0; a < VehicleData[i].Wheels.Count; a++) {
							VehicleData[i].Wheels[a].renderer.enabled = true;
						}
						VehicleData[i].WheelsVisible = true;
					}
				}
				
				if (VehicleData[i].Status == 2) {
					if (dist_distance > 45.0f) {
						VehicleData[i].Status = 1;	// phys backward to kinematic
						RigidBodies--;
						Destroy(Cars[i].rigidbody);
						Cars[i].collider.enabled = false;
						Cars[i].layer = 8;
						for (int a = 0; a < VehicleData[i].Wheels.Count; a++) {
							VehicleData[i].Wheels[a].renderer.enabled = false;
						}
						VehicleData[i].WheelsVisible = false;
					}
				}
				
				// ROAD CYCLE
				// -------------
				if (VehicleData[i].Mode == 0) {
					if (t[i] > 1.0f) {
						// When t passes 1 the car has reached target; subtracting 1 keeps the
						// overshoot, so the motion carries on into the next segment.
						t[i] = t[i] - 1.0f;
						// pick next checkpoint
						if (PosIndex[i] >= 0 && PosIndex[i] < WorldRoadManager.NextPointCount.Length)
						{
							int branch;
							branch = 0;
							// more than one way -> pick randomly
							if (WorldRoadManager.NextPointCount[PosIndex[i]] >= 2) {
								// With two or more successors a branch is drawn from 0 to
								// NextPointCount-1; with one, slot 0 is taken.
								branch = UnityEngine.Random.Range(0, WorldRoadManager.NextPointCount[PosIndex[i]]);
							}
							// set new position and also another nodes for next interpolation
							PosIndex[i] = WorldRoadManager.NextPointIndex[PosIndex[i]*4+branch];
							// Shifts the four-node window by one node. nexttarget always uses slot
							// 0 of the new node, so the tangent at target follows the first branch
							// even if another is drawn later.
							prevtarget[i] = lasttarget[i];
							lasttarget[i] = target[i];
							target[i] =  WorldRoadManager.PointsFrom[PosIndex[i]];
							int nextidx;
							nextidx = WorldRoadManager.NextPointIndex[PosIndex[i]*4 +0];
							nexttarget[i] =  WorldRoadManager.PointsFrom[nextidx];
							// Node types set the approach action: 1001 stops and slowly restarts,
							// 1002 and 1004 wait for phase 1, 1003 and 1005 wait for phase 3.
							if (WorldRoadManager.PointsType[PosIndex[i]] == 1001) { VehicleData[i].Action = 5; } // do smooth stop
							if (WorldRoadManager.PointsType[PosIndex[i]] == 1002) { VehicleData[i].Action = 10; }
							if (WorldRoadManager.PointsType[PosIndex[i]] == 1003) { VehicleData[i].Action = 20; }
							if (WorldRoadManager.PointsType[PosIndex[i]] == 1004) { VehicleData[i].Action = 11; }
							if (WorldRoadManager.PointsType[PosIndex[i]] == 1005) { VehicleData[i].Action = 21; }


						} else {
							Debug.LogError("TOO BIG POINT INDEX on CAR "+i + " PI "+PosIndex[i]);
						}
					}
				}
				
				// SPLINE UPDATE
				// ------------------
				int StepModulo;
				StepModulo = 1;
				if (dist_distance > 60f) StepModulo = 2;
				if (dist_distance > 120f) StepModulo = 4;	// more faster far from camera
				StepModulo = 1;

				// Only Mode 0 cars with Drive 1 move along the spline; with StepModulo at 1 this
				// happens every frame.
				if (VehicleData[i].Mode == 0)
				if (Frames % StepModulo == 0 || StepModulo == 1) {
					if (VehicleData[i].Drive == 1) {
						t[i] = Spline6(i, VehicleData[i].Status, StepModulo, VehicleData[i].Speed,
						               Cars[i].transform.position, prevtarget[i], 
						               lasttarget[i], target[i], nexttarget[i], 
						               t[i]);
					}
				}
			}
		}
		
		return;
	}

}
