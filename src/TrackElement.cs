/*
 * Plain data record for one track element: index, order, material index, width, width-function
 * code, a string type, and StartKP and EndKP values, all set by the constructor.
 */
using UnityEngine;
using System;

public class TrackElement
{
	public int Index;
	public int Order;
	public int MaterialIndex;
	public float Width;
	
	public float StartKP;
	public float EndKP;
	
	public string Type;
	
	public int WidthFunction;
	
	public TrackElement ( int aIndex, int aOrder, int aMaterialIndex, float aWidth, float aStartKP, float aEndKP, int aWidthFunction, string aType)
	{
		Index = aIndex;
		Order = aOrder;
		MaterialIndex = aMaterialIndex;
		Width = aWidth;
		StartKP = aStartKP;
		EndKP = aEndKP;
		WidthFunction = aWidthFunction;
		Type = aType;
	}
}
