/*
 * Puts this object at a random segment start from RoadManager, then each frame jumps it to its
 * first successor segment.
 */
using UnityEngine;

public class RoadDriver : MonoBehaviour {
    private int PosIndex;
    private RoadManager WorldRoadManager;

	// Use this for initialization
	void Start () {
        GameObject roadsParent = GameObject.Find("_Roads");
        if (roadsParent == null)
        {
            Debug.LogError("Cannot find Road object");
        }

        WorldRoadManager = roadsParent.GetComponent<RoadManager>();
        if (WorldRoadManager == null)
        {
            Debug.LogError("Cannot find Road component");
        }
        Debug.Log(WorldRoadManager.PointsFrom.Count);
        PosIndex = Random.Range(0, WorldRoadManager.PointsFrom.Count);

        Vector3 NewPos = WorldRoadManager.PointsFrom[PosIndex];
        transform.position = NewPos;
        Debug.Log("Position set!!!!!");
	}
	
	// Update is called once per frame
	void Update () {
        // Slot PosIndex*4 is the first successor StartManager found, so StartManager must run
        // first; the object advances one segment per frame, not by elapsed time.
        PosIndex = WorldRoadManager.NextPointIndex[PosIndex * 4];
        transform.position = WorldRoadManager.PointsFrom[PosIndex];
	}
}
