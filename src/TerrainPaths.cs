/*
 * Declares a blend-mode enumeration and a terrain path cell record that holds a height, a 2D
 * position and an added flag.
 */
using UnityEngine;

public enum BlendMode
    {	
		Copy,
        Multiply, 
        MultiplyDouble,
        Add,
        AddSmoooth,
        Blend,
    };
	

public struct TerrainPathCell 
{
	public float heightAtCell;
	public Vector2 position;
	public bool isAdded;

}
