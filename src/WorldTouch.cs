/*
 * Fails the level through MissionControl when this object hits a "Platform"-tagged or untagged
 * object, unless the FreeMode preference or FailLevelOnTouch prevents it.
 */
using UnityEngine;

public class WorldTouch : MonoBehaviour {

	bool FreeMode;
	public bool FailLevelOnTouch=true;
	
	void Start () 
	{
		FreeMode=GetBool("FreeMode",false);
	}
	
	void OnCollisionEnter(Collision collision)  
	{
		if(collision.gameObject.tag=="Platform" || collision.gameObject.tag=="Untagged")
		{
			// The object is detached from its parent on any such contact, even when the level is
			// not failed.
			this.transform.parent=null;
			
			GameObject _World=GameObject.Find("_World");
			if(!FreeMode)
				if(FailLevelOnTouch)
					if(_World!=null)
			{	
				MissionControl ms1=_World.GetComponent<MissionControl>();
				ms1.FailLevel("Box hit the ground!",0);
			}
		}
	}
	
	/// <summary>
	/// Only a stored int of exactly 1 counts as true; a missing key reads as 0 and gives false.
	/// </summary>
	static bool GetBool(string name)
	{
		int i=PlayerPrefs.GetInt(name);
	
		if(i==1)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Falls back to defaultValue only when the key has never been stored.
	/// </summary>
	static bool GetBool(string name, bool defaultValue) 
	{
		
		if (PlayerPrefs.HasKey(name)) 
		{
			return GetBool(name);
		}
		else
		{
			return defaultValue;
		}
		
	}

}
