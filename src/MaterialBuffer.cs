/*
 * Accumulates triangle corners and UVs for one material and, in Finalize, turns them into a static
 * child object with a RoadElement2 mesh, a material loaded from Resources by name, and an optional
 * collider. Callers add three vectorlist and three uvlist entries per triangle. Finalize reads
 * both lists in step and then empties them, so one buffer can be filled and flushed repeatedly.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialBuffer 
{
	public int Triangles;
	
	public List<Vector3> vectorlist = new List<Vector3>();
	public List<Vector2> uvlist = new List<Vector2>();
	
	public List<PolySimple> Polys = new List<PolySimple>();
	
	public int MaterialIndex;
	
	public int MakeCollider;
	
	public int WrappingMode;
	
	public string MaterialName;
	
	public float Kp;
	
  public  MaterialBuffer(int aMaterialIndex,int aMakeCollider,int aWrappingMode, string aMaterialName)
	{
		MaterialIndex = aMaterialIndex;
		MaterialName = aMaterialName;
		MakeCollider = aMakeCollider;
		WrappingMode = aWrappingMode;
		
	}
	
	public void Finalize1()
	{
		Debug.Log("Hop");
	}
	
	public void Finalize(GameObject parentObject,Vector3 center)
	{
		// Only whole triangles are used: 7 stored corners give 2 triangles and the seventh is
		// ignored. uvlist must hold at least as many entries as vectorlist.
		int TrianglesIndex = vectorlist.Count/3;
		
		if (TrianglesIndex>0 && MaterialIndex > 0 && MaterialIndex != 6)
		{
		GameObject go = new GameObject("WorldElementMat_"+MaterialIndex.ToString()+"_"+Kp.ToString("0"));
		go.transform.position = center; 
		go.transform.parent = parentObject.transform;
		go.isStatic = true; 
		RoadElement2 element = go.AddComponent<RoadElement2>();
	
		MeshFilter baseMeshFilter = go.GetComponent<MeshFilter>();
		
		baseMeshFilter.mesh = new Mesh();
		
		
		
		Material mat = Resources.Load(MaterialName,typeof(Material)) as Material ;
		// Reset only after the object name above has used it.
		Kp = 0;
		element.renderer.material = mat;
		
		Mesh mesht = baseMeshFilter.sharedMesh;
		
		if (mesht == null) { baseMeshFilter.mesh = new Mesh(); mesht = baseMeshFilter.sharedMesh;}
		 mesht.Clear();
		
		Vector3[] vertices = new Vector3[TrianglesIndex*3];
	    int[] triangles = new int[TrianglesIndex*3];
	    Vector2[] uv = new Vector2[TrianglesIndex*3];
		
		for (int i=0;i<TrianglesIndex;i++)
		{
			vertices[i*3] = vectorlist[i*3];
			vertices[i*3+1] = vectorlist[i*3+1];
			vertices[i*3+2] = vectorlist[i*3+2];
		}
		
		
		for (int i=0;i<TrianglesIndex;i++)
		{	
				uv[i*3] = uvlist[i*3];
				uv[i*3+1] = uvlist[i*3+1];
				uv[i*3+2] = uvlist[i*3+2];
		}
		// Every triangle gets its own three vertices and none are shared, so RecalculateNormals
		// gives each face a flat normal.
		for (int i=0;i<TrianglesIndex;i++)
		{
			triangles[i*3] = i*3;
		   	triangles[i*3+1] = i*3+1;
		    triangles[i*3+2] = i*3+2;
		}
		
		mesht.vertices = vertices;
	    mesht.triangles = triangles;
	    mesht.uv = uv;
		
		mesht.RecalculateNormals();
		mesht.RecalculateBounds();
		mesht.Optimize();
		if (MaterialIndex == 2)
		{ 
			go.renderer.enabled = false;
		}
		// The MeshCollider exists because RoadElement2 requires one; it only gets the mesh here.
		if (MakeCollider==1) 
		{
			MeshCollider meshco = go.GetComponent<MeshCollider>();
			meshco.sharedMesh = mesht;
		}
		  
		}
		
		
		// Runs whether or not an object was built, so the buffer is always empty afterwards.
		vectorlist.Clear ();
			uvlist.Clear ();
	}
}
