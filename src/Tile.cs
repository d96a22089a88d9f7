/*
 * Builds one ground tile. OnInstantiate stores the TileData and grid coordinate, then Initialize
 * scales the tile, loads its mesh and material, and spawns a random number of weighted, randomly
 * picked obstacles as children. ItemDensity decides how many of those obstacles carry an item. The
 * collider helpers fit a ground box under the mesh and a taller overlap box above it. OnDestroy
 * removes the obstacles the tile spawned and despawns enemies found inside the overlap box.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Tile : MonoBehaviour
{
    [SerializeField] private float TileSize = 1;
    [SerializeField] private float ItemDensity = .5f; // goes from 0 (no objects) to 1 (full density)
    [SerializeField] private TileData tileData;
    [SerializeField] BoxCollider groundCollider;
    [SerializeField] MeshFilter groundMesh;
    [SerializeField] Renderer groundRenderer;
    [SerializeField] BoxCollider overlapCollider;

    /// <summary>
    /// Filled by GenerateObstacles and emptied in OnDestroy; every entry is also parented to this
    /// tile.
    /// </summary>
    public List<Obstacle> Obstacles;
    private Coordinate coordinate;

    public void OnInstantiate(TileData _tileData, Coordinate _coord) 
    { 
        tileData = _tileData;
        coordinate = _coord;
        Initialize();
    }


    private void Awake()
    {

    }

    private void Start()
    {

    }

    private void OnValidate()
    {
        // Runs in the editor after inspector changes so the colliders stay fitted to the mesh.
        UpdateCollisionTransforms();
    }

    private void UpdateCollisionTransforms()
    {
        if (groundCollider)
        {
            //move the ground collider center below the mesh center
            Vector3 pos = groundCollider.transform.position;
            // Putting the center at minus the half-height puts the box's top face at y 0. Example:
            // extents.y 0.5 gives center -0.5.
            pos.y = -groundCollider.bounds.extents.y;
            groundCollider.transform.position = pos;

            //change the scale of the ground collider to be half the mesh bounds and keep the collider on top of the ground mesh
            Vector3 scale = groundMesh.sharedMesh.bounds.extents;
            scale.y *= 0.5f;
            // Example: mesh extents (25, 1, 25) become localScale (50, 1, 50), the full mesh width
            // and depth with half the height.
            groundCollider.transform.localScale = 2 * scale;
        }
        if (overlapCollider)
        {
            Vector3 pos = overlapCollider.transform.position;
            pos.y = 2;
            overlapCollider.transform.position = pos;

            Vector3 scale = groundMesh.sharedMesh.bounds.extents;
            scale.y = 2;
            // The overlap box is centered at y 2 with a localScale.y of 4, so it covers the space
            // above the ground where enemies are.
            overlapCollider.transform.localScale = 2 * scale;
        }
    }

    private void Update()
    {

    }

    private void Initialize()
    {
        // TileSize scales x and z only; y stays 1.
        transform.localScale = new Vector3(TileSize, 1, TileSize);

        LoadTileData();

        if (groundCollider)
        {
            UpdateCollisionTransforms();

            // Placement is repeated after the rescale so the offset uses the collider's new
            // height.
            Vector3 pos = groundCollider.transform.position;
            pos.y = -groundCollider.bounds.extents.y;
            groundCollider.transform.position = pos;
        }

    }


    private void LoadTileData()
    {
        // Without TileData the tile keeps its current mesh and spawns no obstacles.
        if (!tileData)
        {
            return;
        }

        if (groundMesh)
        {
            groundMesh.mesh = tileData.groundMesh;

            if (groundRenderer && tileData.groundMaterialOverride)
            {
                groundRenderer.material = tileData.groundMaterialOverride;
            }
        }

        // generate obstacles
        GenerateObstacles(tileData);
    }

    private void GenerateObstacles(TileData tileData)
    {
        List<ObstacleTableEntry> entries = tileData.ObstacleTable.Obstacles;
        float totalWeight = tileData.ObstacleTable.totalWeight;
        int carrotsToSpawn = Mathf.FloorToInt(ItemDensity);
        // Example: ItemDensity 0.5 gives one item with 50% chance; 1.3 would give one for sure
        // plus a 30% chance of a second.
        carrotsToSpawn += Random.value < (ItemDensity - carrotsToSpawn) ? 1 : 0;

        // The int overload excludes y, so the count runs from x to y - 1.
        int count = Random.Range(tileData.ObstacleCountRange.x, tileData.ObstacleCountRange.y);


        for (var i = 0; i < count; i++)
        {
            ObstacleData obstacle = SelectRandomObstacle(entries, totalWeight);

            // Within 3 of either axis, static obstacles are skipped, which opens clear lanes along
            // the axes. A skipped draw still uses up one of the count, so those tiles get fewer
            // obstacles.
            if (Mathf.Abs(coordinate.x) < 3 || Mathf.Abs(coordinate.y) < 3)
            {
                if (obstacle && obstacle.mobility == EObstacleMobility.Static)
                {
                    continue; // don't instantiate
                }
            }

            if (obstacle && obstacle.obstaclePrefab)
            {
                Obstacle newObstacle = Instantiate(obstacle.obstaclePrefab).GetComponent<Obstacle>();
                if (newObstacle)
                {
                    // Items go to the first obstacles that spawn with an Obstacle component until
                    // carrotsToSpawn runs out.
                    bool hasItem = carrotsToSpawn > 0;

                    if (hasItem)
                    {
                        carrotsToSpawn--;
                    }

                    // initialize
                    newObstacle.OnIntantiate(obstacle, hasItem);


                    Obstacles.Add(newObstacle);
                    newObstacle.transform.SetParent(gameObject.transform);
                    // The random local offset is within ±25 on x and z. Because the tile's scale
                    // applies to children, the world spread grows with TileSize.
                    newObstacle.transform.localPosition =
                        50 * new Vector3(Random.Range(-0.5f, 0.5f),
                                                    0,
                                                    Random.Range(-0.5f, 0.5f)
                                                    );

                }
                else
                {
                    Debug.LogWarning("[ANT] "+name+ " has is missing an Obstacle component!!");
                }   
            }
        }
    }

    private ObstacleData SelectRandomObstacle(List<ObstacleTableEntry> _entries, float _totalWeight)
    {
        if (_entries.Count == 0)
        {
            return null;
        }

        // Example with weights 2, 3, 5 (total 10): a roll of 4 passes the first entry (2 < 4),
        // stops at the second (2 + 3 = 5), and returns it.
        float choice = Random.Range(0, _totalWeight);
        int index = 0;
        float cumulativeWeight = _entries[0].weight;

        while (cumulativeWeight < choice && index < _entries.Count - 1)
        {
            index++;
            cumulativeWeight += _entries[index].weight;
        }
        // The walk stops at the last entry, so a roll past the summed weights picks that one.
        return _entries[index].obstacle;
    }

    public float GetTileSize()
    {
        return TileSize;
    }

    private void OnDestroy()
    {
        foreach (Obstacle obst in Obstacles)
        {
            // Unity's bool test is false for destroyed objects, so obstacles already removed
            // elsewhere are skipped.
            if (obst && obst.gameObject)
            {
                Destroy(obst.gameObject);
            }
        }
        Obstacles.Clear();

        //also remove all enemies
        var colliders = Physics.OverlapBox(
            overlapCollider.bounds.center,
            overlapCollider.bounds.extents);

        foreach (Collider col in colliders)
        {
            // The parent lookup also finds enemies whose colliders are on child objects.
            Enemy enemy = col.GetComponentInParent<Enemy>();
            if (enemy)
            {
                EnemySpawnManager.Instance.DespawnEnemy(enemy.gameObject);
            }
        }
    }
}
