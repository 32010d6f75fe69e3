/*
 * Sits on "CarCollection" and holds the level's cars; MissionControl puts the spawned player car
 * at index 0.
 */
using UnityEngine;

public class StartGame : MonoBehaviour {
	public GameObject[] cars;
}
