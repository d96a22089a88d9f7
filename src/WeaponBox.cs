/*
 * A pickup box that bobs and spins. isFinishedSpawning turns true after SpawnDuration. After
 * Lifetime the box starts shrinking every frame, and it is destroyed DespawnDuration later.
 * SmashThisBox destroys it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeaponBox : MonoBehaviour
{
    public WeaponType weaponType;

    [SerializeField] private float SpawnDuration =1f;
    [SerializeField] private float Lifetime =  60f;
    [SerializeField] private float DespawnDuration = 0.5f;
    
    [SerializeField] private Transform meshTransform;

    [SerializeField] private float rotationSpeed = 180f;
    [SerializeField] private float floatingMagnitude = 5f;
    [SerializeField] private float floatingOffset;
    private float floatingParamOffset;

    private bool isDespawning;
    public bool isFinishedSpawning;

    public void SmashThisBox()
    {
        Destroy(this.gameObject);
    }

    public void Awake()
    {
        // A random phase keeps boxes from bobbing in step.
        floatingParamOffset = Random.value;
        if (meshTransform)
        {
            floatingOffset = meshTransform.localPosition.y;
        }
    }

    public void Start()
    {
        StartCoroutine(StartSpawn());
        StartCoroutine(StartDespawn());
    }

    // Update is called once per frame
    void Update()
    {
        if (meshTransform)
        {
            Vector3 newPos = meshTransform.localPosition;
            // (1 + sin) / 2 stays in 0 to 1, so the mesh bobs between floatingOffset and
            // floatingOffset + floatingMagnitude. realtimeSinceStartup ignores timeScale, so boxes
            // keep bobbing during pause while the deltaTime spin stops.
            newPos.y = floatingOffset + floatingMagnitude * (1f + Mathf.Sin(floatingParamOffset + Time.realtimeSinceStartup)) / 2f;
            meshTransform.SetLocalPositionAndRotation(newPos, meshTransform.localRotation);
            meshTransform.Rotate(0f, Time.deltaTime * rotationSpeed, 0f);

            if (isDespawning)
            {
                // The shrink is per frame: at 60 fps over 0.5 s, about 30 frames leave 0.9^30 ≈
                // 0.04 of the size.
                meshTransform.localScale *= 0.9f;
            }
        }
    }

    private IEnumerator StartSpawn()
    {
        
        yield return new WaitForSeconds(SpawnDuration);
        isFinishedSpawning = true;
    }


    private IEnumerator StartDespawn()
    {
        // WaitForSeconds uses scaled time, so pausing also pauses the box's lifetime.
        yield return new WaitForSeconds(Lifetime);
        isDespawning = true;
        StartCoroutine(FinishDespawn());
    }

    private IEnumerator FinishDespawn()
    {
        yield return new WaitForSeconds(DespawnDuration);
        Destroy(gameObject);
    }
}
