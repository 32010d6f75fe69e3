using UnityEngine;

//RequireComponent causes the Unity editor to automatically create 
// the given components if a script is added to an empty GameObject (for example) 
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshCollider))]
[RequireComponent(typeof(MeshRenderer))]

public class RoadElement2  : MonoBehaviour 
{
}
