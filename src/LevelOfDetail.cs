/*
 * Hides this object's child meshes when the player is far away and restores them on return. Every
 * 50 frames it measures the horizontal distance from MissionControl.PlayerPos on "_World" to this
 * object, then swaps each MeshFilter's mesh for null or back to the mesh cached at start.
 * CurrentLod records which state is applied so the swap runs only on a change.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelOfDetail : MonoBehaviour
{
    public float LodDistance=100;

    MissionControl MainMissionControl;
    GameObject MainObject;

    int Frame;

    List <Transform>MeshTransform=new List<Transform>();
    List <Mesh>MeshList=new List<Mesh>();
    
    int CurrentLod=1;
    
    void Start()
    {
        // Random.Range with integers excludes 50, so the start is 1 to 49 and checks on different
        // objects fall on different frames.
        Frame = Random.Range(1,50);
        CurrentLod=1;
        MainObject=GameObject.Find("_World");
        if (MainObject!=null)
        {
            MainMissionControl=MainObject.GetComponent<MissionControl>();
        }

        // Includes this object's own transform as well as every child.
        Transform[] Trans=GetComponentsInChildren<Transform>();
        if (Trans!=null)
        {
            foreach(Transform T in Trans)
            {
                if ( T!=null && T.GetComponent<MeshFilter>()!=null)
                {
                    MeshTransform.Add(T);
                    // Cached meshes are what the restore step puts back after they have been
                    // nulled.
                    MeshList.Add(T.GetComponent<MeshFilter>().mesh);
                }
            }
        }
    }
    
  void Update ()
  {
     if ( Frame>=50)
     {
        Frame=0;
    
       // Only x and z count, so height differences never affect the result.
       float dis=Vector2.Distance(new Vector2 ( MainMissionControl.PlayerPos.x,MainMissionControl.PlayerPos.z),new Vector2(gameObject.transform.position.x,gameObject.transform.position.z));

        if (dis<LodDistance)
        {
            if (CurrentLod!=1)
            {
                for (int i=0;i<MeshTransform.Count;++i)
                {
                  MeshTransform[i].GetComponent<MeshFilter>().mesh=MeshList[i];
                }
                CurrentLod=1;
            }   
        }
        else
        {
          // At exactly LodDistance neither branch runs and the current state is kept.
          if (dis>LodDistance )
          {
            if (CurrentLod!=0)
            {
                for (int i=0;i<MeshTransform.Count;++i)
                {
                    MeshTransform[i].GetComponent<MeshFilter>().mesh=null;
                }
                CurrentLod=0;
            }
          }
        }
     }
     Frame++;
  }
}
