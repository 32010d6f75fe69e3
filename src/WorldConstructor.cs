/*
 * Builds the world mesh at scene start from the tiles placed under the "_World" object.
 * CreateRoadCurve collects the children whose names start with "Tile" and snaps them to a grid. It
 * then sends each one to ProcessTile with its four rotated corner points. ProcessTile loads a cell
 * description text asset, reusing it while consecutive tiles share a cell type. It maps every
 * polygon and road point of the cell from cell-local coordinates onto the tile, then applies an
 * optional sine warp. Polygons go into the shared per-material buffers, and road segments gather
 * in WorldTracks, which is then handed to the RoadManager on "_Roads".
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

public class WorldConstructor:MonoBehaviour 
{
	/// <summary>
	/// Read only from the component on "_World", so it decides which TransformCoord warp every tile
	/// gets.
	/// </summary>
	public int GenerationMode;
	public int Seed;
	public int Length=35;
	public int StartMode=1;
	/// <summary>
	/// World-space road segments gathered from all tiles; cleared at the start of each
	/// CreateRoadCurve and passed to RoadManager at the end.
	/// </summary>
	public static List<RoadPoint> WorldTracks=new List<RoadPoint>();
	/// <summary>
	/// Road points of the cell asset parsed most recently, still in cell-local coordinates.
	/// </summary>
	public static List<RoadPoint> CellTracks=new List<RoadPoint>();
	/// <summary>
	/// Polygons of the cell asset parsed most recently, in cell-local coordinates; reused while
	/// LastCellType matches.
	/// </summary>
	public static List<PolySimple> Polys=new List<PolySimple>();
	
	/// <summary>
	/// Resource path of the cell whose data sits in Polys and CellTracks, so the next tile of the
	/// same type skips parsing.
	/// </summary>
	public static string LastCellType=string.Empty;

	/// <summary>
	/// One buffer per material, looked up by list position through each polygon's MaterialIndex;
	/// CreateRoadCurve fills it so position and first constructor argument match for 0 to 91.
	/// </summary>
	private static List<MaterialBuffer> MaterialBuffers=new List<MaterialBuffer>();


	/// <summary>
	/// Builds the world only when a "_World" object exists, but sets MissionControl.WorldCreated
	/// either way, so waiting code is released even with no world.
	/// </summary>
	void Start()
	{
		Debug.Log("Start World Constructor ################################!");
		DateTime t1=System.DateTime.Now;	
		GameObject _World=GameObject.Find("_World");
		if(_World!=null)
		{
			CreateRoadCurve();
			
		}
		DateTime t2=System.DateTime.Now;	
		TimeSpan ts=t2-t1;
		Debug.Log("World completed in "+((float)(ts.TotalSeconds)).ToString()+" sec");
		MissionControl.WorldCreated=true;
	}

	/// <summary>
	/// Turns a cell-local y into an absolute height: the interpolated tile height P.y plus the
	/// local offset p.y. For example, a tile at y 10 and a local y of 2 gives 12.
	/// </summary>
	private static float GetHeight(Vector3 P, Vector3 p, int HeightMode,float f0,float f1)
	{
		// An exact local y of -1 marks a vertex that is pinned to the absolute height -50,
		// whatever the tile height is.
		if(p.y==-1.0f)
		{
			return -50.0f;

		}
		return (P.y+p.y);
	}
	
	/// <summary>
	/// Bends world coordinates with sine waves. Modes 1, 3 and 5 offset z and y by sines of x,
	/// modes 2, 4 and 6 offset x and y by sines of z, and any other mode returns the input
	/// unchanged.
	/// </summary>
	private static Vector3 TransformCoord(int Mode, Vector3 source)
	{
		Vector3 v=source;

		// For example, in mode 1 a point at x 78.54 has 0.02·x ≈ π/2, so its y is raised by the
		// full 5 units, while at x 0 nothing moves.
		if(Mode==1)
		{

			v.z=source.z+15.0f*Mathf.Sin(source.x*0.006f);
			v.z=source.z+25.0f*Mathf.Sin(source.x*0.009f);
			v.y=source.y+5.0f*Mathf.Sin(source.x*0.02f);

		}
		else if(Mode==2)
		{
			v.x=source.x+15.0f*Mathf.Sin(source.z*0.006f);
			v.x=source.x+25.0f*Mathf.Sin(source.z*0.009f);
			v.y=source.y+5.0f*Mathf.Sin(source.z*0.02f);

		}

		// Modes 3 and 4 use higher frequencies than 1 and 2; modes 5 and 6 match them, but with a
		// vertical amplitude of 1 instead of 5.
		if(Mode==3)
		{
			
			v.z=source.z+15.0f*Mathf.Sin(source.x*0.016f);
			v.z=source.z+25.0f*Mathf.Sin(source.x*0.019f);
			v.y=source.y+5.0f*Mathf.Sin(source.x*0.030f);
			
		}
		else if(Mode==4)
		{
			v.x=source.x+15.0f*Mathf.Sin(source.z*0.016f);
			v.x=source.x+25.0f*Mathf.Sin(source.z*0.019f);
			v.y=source.y+5.0f*Mathf.Sin(source.z*0.030f);
			
		}

		if(Mode==5)
		{
			
			v.z=source.z+15.0f*Mathf.Sin(source.x*0.016f);
			v.z=source.z+25.0f*Mathf.Sin(source.x*0.019f);
			v.y=source.y+1.0f*Mathf.Sin(source.x*0.030f);

		}
		else if(Mode==6)
		{
			v.x=source.x+15.0f*Mathf.Sin(source.z*0.016f);
			v.x=source.x+25.0f*Mathf.Sin(source.z*0.019f);
			v.y=source.y+1.0f*Mathf.Sin(source.z*0.030f);

		}

		return v;
	}
	
	/// <summary>
	/// The tiletype is the text inside the tile name's parentheses, split on ';'. The corners are
	/// ordered so that cell-local x runs from p0 toward p1 (and from p3 toward p2), and cell-local
	/// z runs between those two edges. A tile is skipped if it yields a cell number of 0 or less,
	/// or has fewer than two fields.
	/// </summary>
	private static void ProcessTile(int GenerationMode,GameObject parent,string tiletype, Vector3 p0,Vector3 p1,Vector3 p2,Vector3 p3)
	{
		string[] v1=tiletype.Split(';');
		int cell=0;

		// "rand" needs at least four fields: the third is the minimum and the fourth the range
		// count. For example, "rand;a;3;5" picks a cell from 3 to 7, because Random.Range with
		// ints excludes its upper bound.
		if(v1[0]=="rand")
		{
			if(v1.Length>=4)
			{

				int min=System.Convert.ToInt32(v1[2]);
				int max=System.Convert.ToInt32(v1[3]);
				// The seed comes from the tile's first corner, so the same tile position picks the
				// same random cell on every run. A corner at x 150, z 250 gives 1234567 + 26850 +
				// 45750 = 1307167. This also reseeds Unity's shared generator for later callers.
				UnityEngine.Random.seed=1234567+((int)p0.x*179)+((int)p0.z*183);
				cell=min+UnityEngine.Random.Range(0,max);
			}
			else
			{
				return;
			}
		}
		else
		{
			// A non-numeric first field makes Convert.ToInt32 throw a FormatException.
			cell=System.Convert.ToInt32(v1[0]);
		}

		if(cell<=0)
		{
			return;
		}
		if(v1.Length<2)
		{
			return;
		}
		// The cell number is zero-padded to four digits, so cell 12 loads the resource
		// "Cells/Cell0012".
		string cellname="Cells/Cell"+cell.ToString("0000");
		// Parsing happens only when the cell type changes. Tiles reach this method sorted by name,
		// so tiles of the same type arrive one after another and share the parsed data.
		if(cellname!=LastCellType)
		{
			Polys.Clear();
			CellTracks.Clear();
			// A missing asset makes Resources.Load return null, and the .text access then throws.
			TextAsset CellAsset=(TextAsset)Resources.Load(cellname,typeof(TextAsset));
			StringReader reader=new StringReader (CellAsset.text);
			using (reader)
			{
				string str;
				while ((str = reader.ReadLine()) != null)
				{
					if(str!=null)
					{
						string[] v=str.Split(';');
						// A poly line holds a material index, four 3D cell-local points and four
						// UV pairs, 22 fields in all. Decimals are parsed with the invariant
						// culture, so '.' is always the separator. Lines with any other first
						// field are ignored.
						if(v[0]=="poly")
						{
							Polys.Add(new PolySimple(Convert.ToInt32(v[1]),new Vector3(float.Parse(v[2],CultureInfo.InvariantCulture),float.Parse(v[3],CultureInfo.InvariantCulture),float.Parse(v[4],CultureInfo.InvariantCulture)),
							                         new Vector3(float.Parse(v[5],CultureInfo.InvariantCulture),float.Parse(v[6],CultureInfo.InvariantCulture),float.Parse(v[7],CultureInfo.InvariantCulture)),
							                         new Vector3(float.Parse(v[8],CultureInfo.InvariantCulture),float.Parse(v[9],CultureInfo.InvariantCulture),float.Parse(v[10],CultureInfo.InvariantCulture)),
							                         new Vector3(float.Parse(v[11],CultureInfo.InvariantCulture),float.Parse(v[12],CultureInfo.InvariantCulture),float.Parse(v[13],CultureInfo.InvariantCulture)),
							                         new Vector2(float.Parse(v[14],CultureInfo.InvariantCulture),float.Parse(v[15],CultureInfo.InvariantCulture)),
							                         new Vector2(float.Parse(v[16],CultureInfo.InvariantCulture),float.Parse(v[17],CultureInfo.InvariantCulture)),
							                         new Vector2(float.Parse(v[18],CultureInfo.InvariantCulture),float.Parse(v[19],CultureInfo.InvariantCulture)),
							                         new Vector2(float.Parse(v[20],CultureInfo.InvariantCulture),float.Parse(v[21],CultureInfo.InvariantCulture)),
							                         0,
							                         1,1,1,1
							                         ));
						}
						// A roadpoint line holds a type and the two cell-local endpoints of a road
						// segment.
						if(v[0]=="roadpoint")
						{
							CellTracks.Add(new RoadPoint(int.Parse(v[1]),new Vector3(float.Parse(v[2],CultureInfo.InvariantCulture),float.Parse(v[3],CultureInfo.InvariantCulture),float.Parse(v[4],CultureInfo.InvariantCulture)),new Vector3(float.Parse(v[5],CultureInfo.InvariantCulture),float.Parse(v[6],CultureInfo.InvariantCulture),float.Parse(v[7],CultureInfo.InvariantCulture))));
						}
					}
				}
				reader.Close();
			}
		}
		LastCellType=cellname;

		float kf=1.0f;
		float kmin=0.0f;
		// Each polygon corner is mapped the same way. Local x blends between the p0–p1 and p3–p2
		// edges, and local z blends between those two results. Values from 0 to 1 stay on the
		// tile, and values outside extrapolate past its edges.
		for(int i=0;i<Polys.Count;i++)
		{
			int mi=Polys[i].MaterialIndex;

			float x=Polys[i].p0.x;
			float z=Polys[i].p0.z;
			// With corners at (150, 250), (150, 350), (250, 350) and (250, 250), local x 0.25 and
			// z 0.5 give x0 (150, 275), x1 (250, 275) and a final point of (200, 275).
			Vector3 x0=x*p1+(1.0f-x)*p0;
			Vector3 x1=x*p2+(1.0f-x)*p3;
			Vector3 z0=z*x1+(1.0f-z)*x0;
			// Height is set after the interpolation and before the warp, so TransformCoord sees
			// the final absolute y.
			z0.y=GetHeight(z0,Polys[i].p0,Polys[i].Height0,kf,kmin);			
			z0=TransformCoord(GenerationMode,z0);

			float xa=Polys[i].p1.x;
			float za=Polys[i].p1.z;
			Vector3 xa0=xa*p1+(1.0f-xa)*p0;
			Vector3 xa1=xa*p2+(1.0f-xa)*p3;
			Vector3 za0=za*xa1+(1.0f-za)*xa0;
			za0.y=GetHeight(za0,Polys[i].p1,Polys[i].Height1,kf,kmin);
			za0=TransformCoord(GenerationMode,za0);

			float xb=Polys[i].p2.x;
			float zb=Polys[i].p2.z;
			Vector3 xb0=xb*p1+(1.0f-xb)*p0;
			Vector3 xb1=xb*p2+(1.0f-xb)*p3;
			Vector3 zb0=zb*xb1+(1.0f-zb)*xb0;
			zb0.y=GetHeight(zb0,Polys[i].p2,Polys[i].Height2,kf,kmin);
			zb0=TransformCoord(GenerationMode,zb0);

			float xc=Polys[i].p3.x;
			float zc=Polys[i].p3.z;
			Vector3 xc0=xc*p1+(1.0f-xc)*p0;
			Vector3 xc1=xc*p2+(1.0f-xc)*p3;
			Vector3 zc0=zc*xc1+(1.0f-zc)*xc0;
			zc0.y=GetHeight(zc0,Polys[i].p3,Polys[i].Height3,kf,kmin);
			zc0=TransformCoord(GenerationMode,zc0);

			// The quad is split along its p0–p2 diagonal into two triangles, (0, 1, 2) and (0, 2,
			// 3). The UV lists below are filled in the same order so that vertices and UVs stay
			// aligned.
			MaterialBuffers[mi].vectorlist.Add(z0);
			MaterialBuffers[mi].vectorlist.Add(za0);
			MaterialBuffers[mi].vectorlist.Add(zb0);
			// bot face 1
			MaterialBuffers[mi].vectorlist.Add(z0);
			MaterialBuffers[mi].vectorlist.Add(zb0);
			MaterialBuffers[mi].vectorlist.Add(zc0);

			// Wrapping mode 0 keeps the UVs authored in the cell file; mode 1 projects world x and
			// z from above.
			if(MaterialBuffers[mi].WrappingMode==0)
			{
				MaterialBuffers[mi].uvlist.Add(Polys[i].uv0);
				MaterialBuffers[mi].uvlist.Add(Polys[i].uv1);
				MaterialBuffers[mi].uvlist.Add(Polys[i].uv2);
				// bot face 1
				MaterialBuffers[mi].uvlist.Add(Polys[i].uv0);
				MaterialBuffers[mi].uvlist.Add(Polys[i].uv2);
				MaterialBuffers[mi].uvlist.Add(Polys[i].uv3);
			}
			else
			if(MaterialBuffers[mi].WrappingMode==1)
			{
				// The planar projection gives one UV unit per 10 world units.
				float wf=0.1f;
				float paddingx=z0.x;
				float paddingz=z0.z;
				if(za0.x<paddingx)paddingx=za0.x;if(zb0.x<paddingx)paddingx=zb0.x;if(zc0.x<paddingx)paddingx=zc0.x;
				if(za0.z<paddingz)paddingz=za0.z;if(zb0.z<paddingz)paddingz=zb0.z;if(zc0.z<paddingz)paddingz=zc0.z;

				// The quad's smallest x and z are floored to a multiple of 10, one full texture
				// repeat, which keeps UVs small without moving the pattern. For example, a minimum
				// x of 237 gives 230, so a vertex at x 241 gets u = 1.1.
				paddingx=Mathf.Floor(paddingx*0.1f)*10.0f;
				paddingz=Mathf.Floor(paddingz*0.1f)*10.0f;

				MaterialBuffers[mi].uvlist.Add(new Vector2((z0.x-paddingx)*wf,(z0.z-paddingz)*wf));
				MaterialBuffers[mi].uvlist.Add(new Vector2((za0.x-paddingx)*wf,(za0.z-paddingz)*wf));
				MaterialBuffers[mi].uvlist.Add(new Vector2((zb0.x-paddingx)*wf,(zb0.z-paddingz)*wf));
				// bot face 1
				MaterialBuffers[mi].uvlist.Add(new Vector2((z0.x-paddingx)*wf,(z0.z-paddingz)*wf));
				MaterialBuffers[mi].uvlist.Add(new Vector2((zb0.x-paddingx)*wf,(zb0.z-paddingz)*wf));
				MaterialBuffers[mi].uvlist.Add(new Vector2((zc0.x-paddingx)*wf,(zc0.z-paddingz)*wf));
			}
			// Kp takes the first corner x of the first tile that uses this buffer, and only while
			// it is still 0. If that x is itself 0, a later tile sets it.
			if(MaterialBuffers[mi].Kp==0.0f)
			{
				MaterialBuffers[mi].Kp=p0.x;
			}
		}
		// Every buffer, not only the ones this tile used, is finalized with this tile as parent
		// after each tile.
		for(int i=0;i<MaterialBuffers.Count;i++)
		{
			MaterialBuffers[i].Finalize(parent,Vector3.zero);
		}


		// Road endpoints go through the same interpolation, height and warp as the polygons, so
		// the road points match the generated mesh.
		for(int i=0;i<CellTracks.Count;i++)
		{
			float x=CellTracks[i].p0.x;
			float z=CellTracks[i].p0.z;
			Vector3 x0=x*p1+(1.0f-x)*p0;
			Vector3 x1=x*p2+(1.0f-x)*p3;
			Vector3 z0=z*x1+(1.0f-z)*x0;
			z0.y=GetHeight(z0,CellTracks[i].p0,1,kf,kmin);			
			z0=TransformCoord(GenerationMode,z0);
		
			
			float xa=CellTracks[i].p1.x;
			float za=CellTracks[i].p1.z;
			Vector3 xa0=xa*p1+(1.0f-xa)*p0;
			Vector3 xa1=xa*p2+(1.0f-xa)*p3;
			Vector3 za0=za*xa1+(1.0f-za)*xa0;			
			za0.y=GetHeight(za0,CellTracks[i].p1,1,kf,kmin);
			za0=TransformCoord(GenerationMode,za0);

			WorldTracks.Add(new RoadPoint(CellTracks[i].Type,z0,za0));

		}
		
	}

	/// <summary>
	/// Registers the material buffers, rebuilds the world from the "Tile" children of "_World",
	/// then starts the RoadManager and, if one is present, the TileGenerator.
	/// </summary>
	private static void CreateRoadCurve()
	{
		Debug.Log("Create World");
		// List order is the lookup key for MaterialIndex, so a new material must be appended at
		// the position that the cell files use for it. An index past the last entry throws when a
		// polygon is added.
		MaterialBuffers.Clear();
		MaterialBuffers.Add(new MaterialBuffer(0,1,0,"Materials/grass"));
		MaterialBuffers.Add(new MaterialBuffer(1,1,0,"Materials/1001) RoadTextures"));
		MaterialBuffers.Add(new MaterialBuffer(2,1,0,"Materials/1002) Collider"));
		MaterialBuffers.Add(new MaterialBuffer(3,1,0,"Materials/1023) Mud"));
		MaterialBuffers.Add(new MaterialBuffer(4,1,1,"Materials/1004) Grass"));
		MaterialBuffers.Add(new MaterialBuffer(5,0,0,"Materials/1005) Vegetation"));
		MaterialBuffers.Add(new MaterialBuffer(6,1,0,"Materials/1006) Pavement"));  
		MaterialBuffers.Add(new MaterialBuffer(7,1,0,"Materials/1022) Dirt"));  
		MaterialBuffers.Add(new MaterialBuffer(8,1,0,"Materials/1008) Building"));  
		MaterialBuffers.Add(new MaterialBuffer(9,1,0,"Materials/1009) Building"));  
		MaterialBuffers.Add(new MaterialBuffer(10,1,0,"Materials/1010) Building"));  
		MaterialBuffers.Add(new MaterialBuffer(11,1,0,"Materials/1011) RoadToGrass"));  
		MaterialBuffers.Add(new MaterialBuffer(12,0,0,"Materials/1012) Signs"));  
		MaterialBuffers.Add(new MaterialBuffer(13,0,0,"Materials/1013) Corn"));
		MaterialBuffers.Add(new MaterialBuffer(14,1,0,"Materials/1014) Road"));
		MaterialBuffers.Add(new MaterialBuffer(15,1,0,"Materials/1015) RoadShoulders"));
		MaterialBuffers.Add(new MaterialBuffer(16,1,0,"Materials/1016) ChainFence"));  
		MaterialBuffers.Add(new MaterialBuffer(17,1,0,"Materials/1017) CementWall"));  
		MaterialBuffers.Add(new MaterialBuffer(18,1,0,"Materials/1018) Village1"));  
		MaterialBuffers.Add(new MaterialBuffer(19,1,0,"Materials/1019) Village2"));
		MaterialBuffers.Add(new MaterialBuffer(20,1,0,"Materials/1020) Village3"));
		MaterialBuffers.Add(new MaterialBuffer(21,1,1,"Materials/1021) Asphalt"));
		MaterialBuffers.Add(new MaterialBuffer(22,1,1,"Materials/1022) Dirt"));
		MaterialBuffers.Add(new MaterialBuffer(23,1,1,"Materials/1023) Mud"));
		MaterialBuffers.Add(new MaterialBuffer(24,1,0,"Materials/1024) Highway"));  
		MaterialBuffers.Add(new MaterialBuffer(25,1,0,"Materials/1025) RoadFence"));  
		MaterialBuffers.Add(new MaterialBuffer(26,1,0,"Materials/1026) WallBrick"));  
		MaterialBuffers.Add(new MaterialBuffer(27,1,0,"Materials/1027) WallCement"));  
		MaterialBuffers.Add(new MaterialBuffer(28,1,0,"Materials/1028) RockWall"));  
		MaterialBuffers.Add(new MaterialBuffer(29,1,0,"Materials/1029) Building01"));  
		MaterialBuffers.Add(new MaterialBuffer(30,1,0,"Materials/1030) Building02"));  
		MaterialBuffers.Add(new MaterialBuffer(31,1,0,"Materials/1031) Building03"));  
		MaterialBuffers.Add(new MaterialBuffer(32,1,0,"Materials/1032) Building04"));  
		MaterialBuffers.Add(new MaterialBuffer(33,1,0,"Materials/1033) Tunnel"));  			
		MaterialBuffers.Add(new MaterialBuffer(34,1,0,"Materials/1034) Containers"));  			
		MaterialBuffers.Add(new MaterialBuffer(35,1,0,"Materials/1035) Fences"));
		MaterialBuffers.Add(new MaterialBuffer(36,1,0,"Materials/1036) Water"));
		MaterialBuffers.Add(new MaterialBuffer(37,1,0,"Materials/1037) Rock"));
		MaterialBuffers.Add(new MaterialBuffer(38,1,0,"Materials/1038) Hedge"));
		MaterialBuffers.Add(new MaterialBuffer(39,1,1,"Materials/1039) Sand"));
		MaterialBuffers.Add(new MaterialBuffer(40,1,1,"Materials/1040) Straw"));
		MaterialBuffers.Add(new MaterialBuffer(41,1,0,"Materials/1041) PoliceVan"));  
		MaterialBuffers.Add(new MaterialBuffer(42,1,0,"Materials/1042) Wall"));  
		MaterialBuffers.Add(new MaterialBuffer(43,1,0,"Materials/1043) Wood"));  
		MaterialBuffers.Add(new MaterialBuffer(44,1,0,"Materials/1044) Ads1"));  
		MaterialBuffers.Add(new MaterialBuffer(45,1,0,"Materials/1045) House1"));  
		MaterialBuffers.Add(new MaterialBuffer(46,1,0,"Materials/1046) House2"));  
		MaterialBuffers.Add(new MaterialBuffer(47,1,0,"Materials/1047) House3"));
		MaterialBuffers.Add(new MaterialBuffer(48,1,0,"Materials/1048) Roof1"));  
		MaterialBuffers.Add(new MaterialBuffer(49,1,0,"Materials/1049) Garage1")); 
		MaterialBuffers.Add(new MaterialBuffer(50,1,0,"Materials/1050) Skyscapers1"));
		MaterialBuffers.Add(new MaterialBuffer(51,1,0,"Materials/1051) Warehouse"));
		MaterialBuffers.Add(new MaterialBuffer(52,1,0,"Materials/1052) Rock"));
		MaterialBuffers.Add(new MaterialBuffer(53,1,0,"Materials/1053) MountainRoad")); 
		MaterialBuffers.Add(new MaterialBuffer(54,1,0,"Materials/1054) WoodTile")); 
		MaterialBuffers.Add(new MaterialBuffer(55,1,0,"Materials/1055) Bark")); 
		MaterialBuffers.Add(new MaterialBuffer(56,0,0,"Materials/1056) Green"));
		MaterialBuffers.Add(new MaterialBuffer(57,0,0,"Materials/1056) Green"));
		MaterialBuffers.Add(new MaterialBuffer(58,1,0,"Materials/1058) Ind1"));
		MaterialBuffers.Add(new MaterialBuffer(59,1,0,"Materials/1059) Ind2"));
		MaterialBuffers.Add(new MaterialBuffer(60,1,0,"Materials/1060) CityWooden"));
		MaterialBuffers.Add(new MaterialBuffer(61,1,0,"Materials/1061) ParkingPlace"));
		MaterialBuffers.Add(new MaterialBuffer(62,1,0,"Materials/1062) BrickHouse"));
		MaterialBuffers.Add(new MaterialBuffer(63,1,0,"Materials/1063) Square1"));
		MaterialBuffers.Add(new MaterialBuffer(64,1,0,"Materials/1064) Square2"));
		MaterialBuffers.Add(new MaterialBuffer(65,1,0,"Materials/1065) Crossing"));
		MaterialBuffers.Add(new MaterialBuffer(66,0,0,"Materials/1066) Paprat"));
		MaterialBuffers.Add(new MaterialBuffer(67,0,0,"Materials/1067) Plants"));
		MaterialBuffers.Add(new MaterialBuffer(68,1,0,"Materials/1068) Highrise"));
		MaterialBuffers.Add(new MaterialBuffer(69,1,0,"Materials/1069) Geto"));
		MaterialBuffers.Add(new MaterialBuffer(70,1,0,"Materials/1070) Warehouse"));
		MaterialBuffers.Add(new MaterialBuffer(71,1,0,"Materials/1071) Parkhouse"));
		MaterialBuffers.Add(new MaterialBuffer(72,1,0,"Materials/1072) Industry"));
		MaterialBuffers.Add(new MaterialBuffer(73,1,0,"Materials/1073) GarageDoor"));
		MaterialBuffers.Add(new MaterialBuffer(74,1,0,"Materials/1074) MetalRoof"));
		MaterialBuffers.Add(new MaterialBuffer(75,1,0,"Materials/1075) Concrete"));
		MaterialBuffers.Add(new MaterialBuffer(76,1,0,"Materials/1076) Bricks"));
		MaterialBuffers.Add(new MaterialBuffer(77,1,0,"Materials/1077) IndProps"));
		MaterialBuffers.Add(new MaterialBuffer(78,1,0,"Materials/1078) Shops"));
		MaterialBuffers.Add(new MaterialBuffer(79,1,0,"Materials/1079) TrafficLights"));
		MaterialBuffers.Add(new MaterialBuffer(80,0,0,"Materials/1080) LightRed"));
		MaterialBuffers.Add(new MaterialBuffer(81,1,0,"Materials/1081) WrongWay"));
		MaterialBuffers.Add(new MaterialBuffer(82,1,0,"Materials/1082) LightGreen"));
		MaterialBuffers.Add(new MaterialBuffer(83,1,0,"Materials/1083) Tende"));
		MaterialBuffers.Add(new MaterialBuffer(84,1,0,"Materials/1084) Logos"));
		MaterialBuffers.Add(new MaterialBuffer(85,1,0,"Materials/1085) Dirt1"));
		MaterialBuffers.Add(new MaterialBuffer(86,1,0,"Materials/1086) Dirt2"));
		MaterialBuffers.Add(new MaterialBuffer(87,1,0,"Materials/1087) Dirt3"));
		MaterialBuffers.Add(new MaterialBuffer(88,1,0,"Materials/1088) Farmland"));
		MaterialBuffers.Add(new MaterialBuffer(89,1,0,"Materials/1089) Flowers"));
		MaterialBuffers.Add(new MaterialBuffer(90,1,0,"Materials/1090) WoodHouse"));
		MaterialBuffers.Add(new MaterialBuffer(91,1,0,"Materials/1091) Stripes1"));

		WorldTracks.Clear();
		GameObject _World=GameObject.Find("_World");
		// This static method reads GenerationMode from the component on "_World", not from
		// whichever instance called Start.
		WorldConstructor cntr=_World.GetComponent<WorldConstructor>();
		int Mode=cntr.GenerationMode;
		Transform[] t=_World.GetComponentsInChildren<Transform>();
		// Keys combine the name and position, so tiles of the same type sort next to each other
		// and the cell cache is reused. Two tiles with the same name at the same position make Add
		// throw an ArgumentException.
		SortedList<string,Transform> tiles=new SortedList<string,Transform>();
		Debug.Log("#$$$$$$$$$$$$$$$$$$$$$$$$$$$$#");
		if(t!=null)
		{

			foreach(Transform child in t)
			{	
				if(child!=null)
				{
					if(child.name.IndexOf("Tile")==0)
					{
						tiles.Add(child.name+" "+child.transform.position.ToString(),child);
					}
				}
			}
			List<Transform> l=new List<Transform>(tiles.Values);
			// Runs before any tile is processed; it destroys every descendant of "_World" whose
			// name starts with WorldElementMat or RoadElementMat.
			Clear();
			foreach(Transform child in l)
			{	
				if(child!=null)
				{
					if(child.name.IndexOf("Tile")==0)
					{
						// Tiles snap to a 100-unit grid in x and z and to 10 units in y. For
						// example, a local x of 147 rounds 1.47 down to 1 and becomes 100.
						float xr=Mathf.RoundToInt(child.localPosition.x/100.0f)*100;
						float yr=Mathf.RoundToInt(child.localPosition.y/10.0f)*10;
						float zr=Mathf.RoundToInt(child.localPosition.z/100.0f)*100;
						child.localPosition=new Vector3(xr,yr,zr);
						child.gameObject.isStatic=true;

							// A tile named "Tile (12;a)" yields the type string "12;a".
							string x=child.name;
							int i1=x.IndexOf("(");
							int i2=x.IndexOf(")");
							if(i1>=0 && i2 >=0)
							{
								string s1=x.Substring(i1+1,i2-i1-1);
								float k1=50.0f;
								float k2=50.0f;
								
								// The corners lie 50 units from the tile centre, giving a 100-unit
								// square that matches the snapping grid.
								Vector3 k0=new Vector3(child.position.x-k1,child.position.y,child.position.z-k2);
								Vector3 k3=new Vector3(child.position.x-k1,child.position.y,child.position.z+k2);
								Vector3 k2p=new Vector3(child.position.x+k1,child.position.y,child.position.z+k2);
								Vector3 k1p=new Vector3(child.position.x+k1,child.position.y,child.position.z-k2);
								
								// A yaw of 90, 180 or 270 degrees rotates which world corner
								// becomes p0, so cell content turns with the tile. Any other yaw,
								// such as 45, uses the unrotated order.
								int turn=Mathf.RoundToInt(child.eulerAngles.y);
								if(turn==90)
								{
									k1p=new Vector3(child.position.x-k1,child.position.y,child.position.z-k2);
									k0=new Vector3(child.position.x-k1,child.position.y,child.position.z+k2);
									k3=new Vector3(child.position.x+k1,child.position.y,child.position.z+k2);
									k2p=new Vector3(child.position.x+k1,child.position.y,child.position.z-k2);
								}
								else if(turn==180)
								{
									k2p=new Vector3(child.position.x-k1,child.position.y,child.position.z-k2);
									k1p=new Vector3(child.position.x-k1,child.position.y,child.position.z+k2);
									k0=new Vector3(child.position.x+k1,child.position.y,child.position.z+k2);
									k3=new Vector3(child.position.x+k1,child.position.y,child.position.z-k2);
								}
								else if(turn==270)
								{
									k3=new Vector3(child.position.x-k1,child.position.y,child.position.z-k2);
									k2p=new Vector3(child.position.x-k1,child.position.y,child.position.z+k2);
									k1p=new Vector3(child.position.x+k1,child.position.y,child.position.z+k2);
									k0=new Vector3(child.position.x+k1,child.position.y,child.position.z-k2);
								}
								// Corners are passed in the order k0, k3, k2p, k1p, which makes
								// cell-local x follow world z at zero rotation.
								ProcessTile(Mode,child.gameObject,s1,k0,k3,k2p,k1p);
							}
							else
							{
								Debug.Log("Objects under _World transform must be called: 'Tile (name_of_tile)'");
							}
					}
				}
			}

		}


		// If "_Roads" is missing, Find returns null and GetComponent throws before the null check
		// below.
		GameObject _Roads=GameObject.Find("_Roads");
		RoadManager Mgr=_Roads.GetComponent<RoadManager>();
		if(Mgr!=null)
		{

			Debug.Log("Total roadpoints in the world: "+WorldTracks.Count.ToString());
			Mgr.PointsFrom.Clear();
			Mgr.PointsTo.Clear();
			Mgr.PointsType.Clear();
			// The three lists stay parallel, with index i describing segment i by its start point,
			// end point and type.
			for(int i=0;i<WorldTracks.Count;i++)
			{
				Mgr.PointsFrom.Add(WorldTracks[i].p0);
				Mgr.PointsTo.Add(WorldTracks[i].p1);
				Mgr.PointsType.Add(WorldTracks[i].Type);
			}
			Debug.Log("Now start Traffic Manager");
			Mgr.StartManager();
			Debug.Log("Road manager started");
		}
		TileGenerator Mgr1=_World.GetComponent<TileGenerator>();
		if(Mgr1!=null)
		{
			Mgr1.StartManager();
		}
	}

	/// <summary>
	/// Destroys at once every descendant of "_World" whose name starts with WorldElementMat or
	/// RoadElementMat.
	/// </summary>
	static void Clear()
	{
		GameObject _World=GameObject.Find("_World");
		Transform[] t=_World.GetComponentsInChildren<Transform>();
		if(t!=null)
		{
			foreach(Transform child in t)
			{	
				if(child!=null)
				{
					if(child.name.IndexOf("WorldElementMat")==0 || child.name.IndexOf("RoadElementMat")==0)
					{
						UnityEngine.Object.DestroyImmediate(child.gameObject);
					}
				}
			}			
		}
	}

	/// <summary>
	/// Hides the renderer and disables the collider of every "Tile" descendant, leaving their
	/// GameObjects active.
	/// </summary>
	static void DisableEdit()
	{
		GameObject _World=GameObject.Find("_World");
		Transform[] t=_World.GetComponentsInChildren<Transform>();
		if(t!=null)
		{
			foreach(Transform child in t)
			{	
				if(child!=null)
				{
					if(child.name.IndexOf("Tile")==0)
					{
						child.gameObject.renderer.enabled=false;
						child.gameObject.collider.enabled=false;
					}
				}
			}
		}
	}



}
