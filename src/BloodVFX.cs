/*
 * Spawns blood decals where this object's particles hit objects that carry a Rigidbody, with
 * random spin and size, up to a set number per particle system.
 */
using System.Collections.Generic;
using UnityEngine;

public class BloodVFX : MonoBehaviour
{
    public ParticleSystem part;
    public List<ParticleCollisionEvent> collisionEvents;
    public GameObject bloodDecalPrefab;
    public int decalLimitPerPS = 10;
    /// <summary>
    /// This count is never reset, so once decalLimitPerPS decals exist this component spawns no
    /// more.
    /// </summary>
    private int decalCount = 0;

    void Start()
    {
        part = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    void Update()
    {

    }

    void OnParticleCollision(GameObject other)
    {
        int numCollisionEvents = part.GetCollisionEvents(other, collisionEvents);

        Rigidbody rb = other.GetComponent<Rigidbody>();

        for (int i = 0; i < numCollisionEvents && decalCount < decalLimitPerPS; i++)
        {
            if (rb)
            {
                Vector3 hitPoint = collisionEvents[i].intersection;

                GameObject decalObject = Instantiate(bloodDecalPrefab, hitPoint, Quaternion.identity);

                decalObject.transform.rotation = Quaternion.Euler(90f, 0f, Random.Range(0f, 360f));
                // Multiplies the prefab's own scale by 0.5 to 2, so a 1-unit decal ends up between
                // 0.5 and 2 units.
                decalObject.transform.localScale *= Random.Range(0.5f, 2f);
                decalCount++;
            }

        }
    }
}
