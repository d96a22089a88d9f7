/*
 * An asset for one ground tile: a mesh, an optional material override, an obstacle table with
 * extra entries, and an obstacle count range.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TD_", menuName = "ScriptableObjects/TileData", order = 1)]
public class TileData : ScriptableObject
{
	public Mesh groundMesh;
	public Material groundMaterialOverride;
	public ObstacleTable ObstacleTable;
	public List<ObstacleTableEntry> Obstacles;
	public Coordinate ObstacleCountRange = new Coordinate(3, 6);

	void OnValidate()
	{
	}
}
