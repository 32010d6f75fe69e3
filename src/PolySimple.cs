/*
 * Stores a four-corner polygon with UVs and integer tags, and flattens terrain under a triangle.
 * Flatten moves the triangle into terrain-local space and walks the heightmap cells under its
 * padded bounds. For each cell it casts a downward ray through TriangleRayIntersection and writes
 * hit heights, scaled to the 0–1 range, into the caller's heights array. It never applies that
 * array to the terrain itself.
 */
using UnityEngine;

public class PolySimple 
{
	public int MaterialIndex;
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 p2;
	public Vector3 p3;
	
	public Vector2 uv0;
	public Vector2 uv1;
	public Vector2 uv2;
	public Vector2 uv3;
	
	public int Level;
	
	public int Height0;
	public int Height1;
	public int Height2;
	public int Height3;
	
	public PolySimple(int aMaterialIndex, Vector3 ap0, Vector3 ap1, Vector3 ap2, Vector3 ap3, Vector2 auv0, Vector2 auv1, Vector2 auv2, Vector2 auv3,int aLevel, int aHeight0, int aHeight1, int aHeight2, int aHeight3)
	{
		MaterialIndex = aMaterialIndex;
		p0 = ap0;
		p1 = ap1;
		p2 = ap2;
		p3 = ap3;
		
		uv0 = auv0;
		uv1 = auv1;
		uv2 = auv2;
		uv3 = auv3;
		
		Level = aLevel;
		Height0 = aHeight0;
		Height1 = aHeight1;
		Height2 = aHeight2;
		Height3 = aHeight3;
	}
/// <summary>
/// Returns the y where the ray line + u·dir, with u ≥ 0, meets triangle ABC. It returns -20000 for
/// a degenerate triangle, a ray parallel to the plane, a plane behind the origin, or a point
/// outside the triangle.
/// </summary>
private static float TriangleRayIntersection(Vector3 A, Vector3 B, Vector3 C, Vector3 line, Vector3 dir)
	{

	
    Vector3 p;
    Vector3 q;
    double u;

    Vector3 normal;
    Vector3 rayvector;

    normal = Vector3.Cross(B - A, C - A);
    if(normal==Vector3.zero)
    {
    	return -20000;
    }
    
    Vector3 BminusA = B-A;
    Vector3 CminusA = C-A;
    rayvector = line - A;

    // ray triangle intersection:
    
    double udiv = Vector3.Dot(normal, rayvector);
    double vdiv = Vector3.Dot(normal, dir);
    // A near-zero dot of normal and direction means the ray runs along the plane, as with a
    // vertical triangle under Flatten's vertical ray.
    if(Mathf.Abs((float)vdiv) < 0.00001f)
    {
    	
     if (udiv==0.0) 
     {
     	return -20000;
     }
     return -20000;
    }
    
   	// This solves normal·(line + u·dir − A) = 0. With Flatten's origin y of 5000 and dir y of
   	// -10000, u = 0.5 reaches y 0.
   	u = -udiv/vdiv;
	if(u < 0) 
	 {
		return -20000;
	 }
    p = line + (float)u * dir;

    // compute barycentric coordinates:

    double uu = Vector3.Dot(BminusA, BminusA);
    double uv = Vector3.Dot(BminusA, CminusA); 
    double vv = Vector3.Dot(CminusA, CminusA); 
    q = p-A;
    double wu = Vector3.Dot(q, BminusA); 
    double wv = Vector3.Dot(q, CminusA); 
    // Example: for A(0,0,0), B(1,0,0), C(0,0,1) and p at x 0.25, z 0.25, D = -1 and both weights
    // are 0.25, so p is inside.
    double D = uv*uv - uu*vv; 
    // get coords for point in triangle plane:
    u = (uv*wv-vv*wu)/D; 
    if(u<0 || u>1)
	{
		return -20000 ; // point is outside triangle plane
	}
    double v = (uv*wu-uu*wv)/D; 
    if(v<0 || u+v>1) { 
 return -20000;        // point is outside triangle plane
}

    return p.y;
}
	public void Flatten(Vector3 v0,Vector3 v1, Vector3 v2, Terrain terr, float[,] heights)
	{
		if (terr == null)return;
		int width = terr.terrainData.heightmapWidth;
		int height = terr.terrainData.heightmapHeight ;
		
		// This gives terrain-local coordinates, lowered a further 0.4 so the heights written end
		// up that far below the triangle.
		v0-= new Vector3(terr.transform.position.x,terr.transform.position.y+0.4f,terr.transform.position.z);
		v1-= new Vector3(terr.transform.position.x,terr.transform.position.y+0.4f,terr.transform.position.z);
		v2-= new Vector3(terr.transform.position.x,terr.transform.position.y+0.4f,terr.transform.position.z);
		
		
//Find the bounds of the patch on the height grid
		float minx=v0.x;
		float minz=v0.z;
		float maxx=v0.x;
		float maxz=v0.z;
		
		if(v1.x<minx)minx=v1.x;
		if(v2.x<minx)minx =v2.x;
		if(v1.z<minz)minz=v1.z;
		if(v2.z<minz)minz =v2.z;
			
		if(v1.x>maxx)maxx=v1.x;
		if(v2.x>maxx)maxx =v2.x;
		if(v1.z>maxz)maxz=v1.z;
		if(v2.z>maxz)maxz =v2.z;
		
		float centerx = 0.5f*(minx+maxx);
		float centerz = 0.5f*(minz+maxz);
	
		float height0 =0; 
		float height1=0;
		float height2=0;
		float height3=0;
		
		Vector3 Dir;
		Vector3 Orig;
		Orig.x = 10;
		Orig.y = 5000;
		Orig.z = 10;
		
		Dir.x = 0;
		Dir.y = -10000;
		Dir.z = 0;
		
		minx-=10;
		minz-=10;
		maxx+=10;
		maxz+=10;
		 
		
		
		// World x divided by heightmapScale.x and truncated gives the cell column. For example,
		// scale 2 with x from 3 to 9 covers columns 1 to 4.
		for(int x=(int)(minx/terr.terrainData.heightmapScale.x);x<=(int)(maxx/terr.terrainData.heightmapScale.x);x++)
		{
			for(int z=(int)(minz/terr.terrainData.heightmapScale.z);z<=(int)(maxz/terr.terrainData.heightmapScale.z);z++)
			{
				
				
					height0 = -19000;
					
					Orig.x = x*terr.terrainData.heightmapScale.x; 
					Orig.z = z*terr.terrainData.heightmapScale.z; 
					height1 = TriangleRayIntersection(v0,v1,v2,Orig,Dir);
					Orig.x = x*terr.terrainData.heightmapScale.x - 0.1f; 
					Orig.z = z*terr.terrainData.heightmapScale.z - 0.1f; 
					height2 = TriangleRayIntersection(v0,v1,v2,Orig,Dir);
					Orig.x = x*terr.terrainData.heightmapScale.x + 0.1f; 
					Orig.z = z*terr.terrainData.heightmapScale.z + 0.1f; 
					height3 = TriangleRayIntersection(v0,v1,v2,Orig,Dir);
					// Only the centre ray sets height0. A miss leaves it at -19000, which fails
					// the 0.09 test below, so only hits are written.
					if (height1 > -10000){height0 = height1;} 
				
				if (height0 < -19000)
				{
				}
				else
				{
					
					// heights is indexed [row z, column x], matching the width and height checks.
					if(x>=0 && z>=0 && x<width && z<height)
					{
						if (height0>= 0.09f){
						
						
						// This simplifies to (h − 0.05) / heightmapScale.y, a fraction of the
						// terrain's height range. For example, h 10.05 with scale.y 600 gives
						// about 0.0167. Results of 1 or more are not written.
						float newHeight = (height0- 0.05f)*0.01f/(terr.terrainData.heightmapScale.y/ 100.0f);
						if(newHeight <0){newHeight = 1; }
						
						if (newHeight <1){	heights[z,x] = newHeight;}
					}
					}
				}
			}
	
		}
	
	}
	
	
	
	public void FlattenOld(Vector3 v0,Vector3 v1, Vector3 v2, Terrain terr, float[,] heights)
	{
	}
}
