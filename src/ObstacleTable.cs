/*
 * A weighted list of obstacle assets. OnValidate runs in the editor and sums the entry weights
 * into totalWeight, so weights 1, 1 and 2 store 4.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct ObstacleTableEntry
{
	public ObstacleData obstacle;
	public float weight;

	public ObstacleTableEntry(ObstacleData _obstacle = null, float _weight = 1.0f) { obstacle = _obstacle; weight = _weight; }
}

[CreateAssetMenu(fileName = "OT_", menuName = "ScriptableObjects/ObstacleTable", order = 1)]
public class ObstacleTable : ScriptableObject
{
	public List<ObstacleTableEntry> Obstacles;
	public float totalWeight;

	void OnValidate()
	{
		float weight = 0.0f;

		foreach (ObstacleTableEntry o in Obstacles)
		{
			weight += o.weight;
		}
		totalWeight = weight;
	}

	public float GetTotalWeight()
	{
		return totalWeight;
	}

}
