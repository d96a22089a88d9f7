/*
 * Configures a placed obstacle from its ObstacleData and handles hits. OnIntantiate applies the
 * data's mesh, a random yaw and a random scale, and Start then puts the object on the layer the
 * data names. A hit on a destructable obstacle replaces it with its broken prefab, notifies
 * GameManager and destroys this object.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    [SerializeField]
    private MeshFilter mesh;

    [SerializeField]
    private ObstacleData Data;

    public bool hasItem = false;

    private void Awake()
    {
    }

    public void OnIntantiate(ObstacleData _data, bool _hasItem = false)
    {
        Data = _data;
        hasItem = _hasItem;
        // Without data, only the flag is stored and the transform is left as it is.
        if (!Data) return;
        if (mesh && Data.mesh)
            mesh.mesh = Data.mesh;
        gameObject.transform.rotation = Quaternion.Euler(0.0f, Random.Range(0.0f, Data.YawRotationRange), 0.0f);
        // The scale is multiplied, so it compounds with the prefab's own scale.
        gameObject.transform.localScale *= Random.Range(Data.scaleRange.x, Data.scaleRange.y);
    }

    public void ObstacleGotHit()
    {
        // There was crash
        if(Data.mobility == EObstacleMobility.Destructable)
        {
            if(Data.destructablePrefab)
            {
                GameObject destroyed = Instantiate(Data.destructablePrefab, transform.position, Quaternion.identity);
                // The broken version copies the randomised scale.
                destroyed.transform.localScale = transform.localScale;
            }
            GameManager.Instance.ObstacleDestroyed(this);
            Destroy(this.gameObject);
        }
        
        
    }

    private void Start()
    {
        // Make sure this is always on Obstacle layer
        gameObject.layer = (int)Data.obstacleLayerMask;
    }

    private void Update()
    {
        
    }
}
