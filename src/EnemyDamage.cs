/*
 * Applies collision damage on objects tagged Enemy: when any contact point involves a collider
 * tagged Enemy, MissionControl.HitEnemy receives minus twice the relative impact speed.
 */
using UnityEngine;

public class EnemyDamage : MonoBehaviour
{
    public AudioClip Sound;
    
    void OnCollisionEnter(Collision collision)
    {
        
        if(gameObject.tag=="Enemy")
        {
            GameObject w = GameObject.Find("_World");
            MissionControl MC = w.GetComponent<MissionControl>();

            int tag = 0;

            // Contacts are scanned because the colliders touching may be children with their own
            // tags, not the root object.
            for (int i = 0; i < collision.contacts.Length; i++)
            {
                if (collision.contacts[i].thisCollider.tag=="Enemy" || collision.contacts[i].otherCollider.tag == "Enemy")
                {
                    tag = 2;
                }
            }

            if (tag==2 )
            {
                // A relative speed of 5 gives HitEnemy(-10); faster impacts scale linearly.
                MC.HitEnemy(-collision.relativeVelocity.magnitude * 2);
                Debug.Log("!!--Hit "+collision.impactForceSum + " :::: " +gameObject.name+
                    "("+gameObject.tag+") to "+ collision.gameObject.name + " ("+collision.gameObject.tag+") "+
                    collision.relativeVelocity.magnitude);
            }
        }
    }
}
