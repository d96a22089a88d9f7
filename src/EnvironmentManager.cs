/*
 * Streams a square of ground tiles around the player. Start fills the square around coordinate (0,
 * 0). Update maps the player's position to a grid coordinate each frame and, when it changes,
 * destroys tiles that left the square and spawns tiles that entered it, each with a random
 * TileData. Tiles maps every loaded coordinate to its tile, and LastCoord marks the centre of the
 * loaded square.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentManager : MonoBehaviour
{
    [SerializeField]
    private GameObject tilePrefab;
    [SerializeField]
    private List<TileData> tileData;


    //ground tiles
    [SerializeField]
    private int GroundGridCount = 5;
    [SerializeField]
    private float GroundGridTileSize = 10.0f;
    private int TileCount;

    private Dictionary<Coordinate, Tile> Tiles = new Dictionary<Coordinate, Tile>();
    private Coordinate LastCoord = new Coordinate(0, 0);

    private void Awake()
    {
        TileCount = GroundGridCount;

        // When the first TileData has a ground mesh, the tile size is set to that mesh's full
        // depth along z, overriding the inspector value.
        if (tileData.Count > 0)
            if (tileData[0])
                if (tileData[0].groundMesh)
                    GroundGridTileSize = tileData[0].groundMesh.bounds.extents.z * 2.0f;
    }

    private void Start()
    {
        HashSet<Coordinate> intialCoords = CalculateLoadedCoords(LastCoord);
        foreach (Coordinate coord in intialCoords)
        {
            SpawnTile(coord);
        }
    }

    private Tile SpawnTile(Coordinate Coord)
    {
        Tile Tile = Instantiate(tilePrefab).GetComponent<Tile>();
        if (Tile)
        {
            // Integer Random.Range excludes the upper bound, so every index in the list can be
            // picked.
            TileData data = tileData[Random.Range(0,tileData.Count)];

            Tile.OnInstantiate(data, Coord);
            Tile.transform.position = WorldCoordToPosition(Coord);
            Tiles.Add(Coord, Tile);
        }
        return Tile;
    }

    private void Update()
    {
        Vector3 position = EnemySpawnManager.Instance.Player.transform.position;
        Coordinate Coord = PositionToWorldCoord(position);
        if(Coord != LastCoord)
        {
            // Example with GroundGridCount 5: moving from (0, 0) to (1, 0) removes the five coords
            // with x = -2 and loads the five with x = 3.
            HashSet<Coordinate> PreviousCoords = CalculateLoadedCoords(LastCoord);
            HashSet<Coordinate> NextCoords = CalculateLoadedCoords(Coord);

            // Identify coords that are no longer loaded
            HashSet<Coordinate> CoordsToRemove = new HashSet<Coordinate>(PreviousCoords);
            CoordsToRemove.ExceptWith(NextCoords);

            // Identify coords that are newly loaded
            HashSet<Coordinate> CoordsToLoad = new HashSet<Coordinate>(NextCoords);
            CoordsToLoad.ExceptWith(PreviousCoords);

            // Update bookkeeping
            LastCoord = Coord;
            // Unload coords
            foreach (Coordinate coord in CoordsToRemove)
            {   
                // Remove tile from map
                Tile tile = Tiles[coord];
                if (tile)
                {
                    Destroy(tile.gameObject);
                }
                Tiles.Remove(coord);
            }

            // Load coords
            foreach(Coordinate coord in CoordsToLoad)
            {
                // Spawn World tile
                SpawnTile(coord);
            }

        }
    }

    public int GetTileIndexFromCoord(Coordinate Coord)
    {
        return GetTileIndexFromCoord(Coord.x, Coord.y);
    }

    public int GetTileIndexFromCoord(int x, int y)
    {
        // With a count of 5, coordinate (7, 3) gives 3 * 5 + 2 = 17. For non-negative coordinates
        // the index stays below the count squared.
        int x2 = x % GroundGridCount;
        int y2 = y % GroundGridCount;
        return ((y2) * GroundGridCount) + x2;
    }

    public Vector3 WorldCoordToPosition(Coordinate Coord)
    {
        return new Vector3(Coord.x * GroundGridTileSize, 0.0f, Coord.y * GroundGridTileSize);
    }

    public Coordinate PositionToWorldCoord(Vector3 Position)
    {
        Vector3 GridPosition = Position / GroundGridTileSize;
        // Flooring places negative positions in negative cells. x = -0.5 with size 10 gives -0.05,
        // which floors to -1 rather than 0.
        int X = Mathf.FloorToInt(GridPosition.x);
        int Y = Mathf.FloorToInt(GridPosition.z);
        return new Coordinate(X, Y);
    }

    public HashSet<Coordinate> CalculateLoadedCoords(Coordinate Origin)
    {
        HashSet<Coordinate> Coords = new HashSet<Coordinate>();
        // Offsets run from -halfRange to +halfRange, so a count of 5 loads a 5 by 5 square, and an
        // even count of 4 loads 5 by 5 as well.
        int halfRange = GroundGridCount / 2;
        for (int y = -halfRange; y <= halfRange; y++)
        {
            for (int x = -halfRange; x <= halfRange; x++)
            {
                Coords.Add(Origin + new Coordinate(x, y));
            }
        }
        return Coords;
    }
}
