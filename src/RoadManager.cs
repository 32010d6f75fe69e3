/*
 * Stores road segments as parallel start and end point lists, and StartManager links each segment
 * to up to four successors whose start lies within half a unit of its end.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadManager : MonoBehaviour {

    public int Mode;

    public List<Vector3> PointsFrom = new List<Vector3>();          // Point sequence it defines segment
     public List<Vector3> PointsTo = new List<Vector3>();            // point sequence
     public List<int> PointsType = new List<int>();

    public List<Vector3> CenterNodes = new List<Vector3>();
    public List<Vector3> LeftNodes = new List<Vector3>();
    public List<Vector3> RightNodes = new List<Vector3>();

    public int[] NextPoint;
    /// <summary>
    /// Flattened table with four slots per segment: slot i*4+k holds segment i's k-th successor.
    /// </summary>
    public int[] NextPointIndex;
    /// <summary>
    /// Number of filled successor slots for each segment.
    /// </summary>
    public int[] NextPointCount;


    public void StartManager()
    {

        Debug.Log("->> Start World Roads: " + PointsFrom.Count);

        NextPointIndex = new int[PointsFrom.Count*4];  // max 4 next point
        NextPointCount = new int[PointsFrom.Count];


        for (int nextPoint = 0; nextPoint < PointsTo.Count; nextPoint++)
        {
            NextPointCount[nextPoint] = 0;

            // Placeholders -1 to -4 mark empty slots and are overwritten in order as successors
            // are found.
            NextPointIndex[nextPoint * 4 + 0] = -1;
            NextPointIndex[nextPoint * 4 + 1] = -2;
            NextPointIndex[nextPoint * 4 + 2] = -3;
            NextPointIndex[nextPoint * 4 + 3] = -4;

            for (int lookingPoint = 0; lookingPoint < PointsTo.Count; lookingPoint++)
            {
                // A segment never counts as its own successor.
                if (nextPoint == lookingPoint)
                {
                    continue;
                }

                // Example: segment 3 ends at (10,0,0) and segment 7 starts at (10.2,0,0); the
                // distance 0.2 is under 0.5, so NextPointIndex[12] becomes 7 and the count becomes
                // 1.
                float distanceBetween = Vector3.Distance(PointsTo[nextPoint], PointsFrom[lookingPoint]);

                if (distanceBetween < 0.5f)
                {
                    NextPointIndex[nextPoint * 4 + NextPointCount[nextPoint]] = lookingPoint;
                    NextPointCount[nextPoint]++;

                    if (NextPointCount[nextPoint] >= 4)
                    {
                        Debug.LogError("Too many points in a node");
                        break;
                    }

                }

            }

            if (NextPointCount[nextPoint] == 0)
            {
                Debug.LogError(nextPoint + " - cannot find next point " + NextPointCount[nextPoint] + " at location " + PointsTo[nextPoint]);
            }
        }
    }

}
