/*
 * An asset describing one obstacle kind: prefab and mesh, scale range, mobility, collision shape,
 * yaw spread, layer and a destructable prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OD_", menuName = "ScriptableObjects/ObstacleData", order = 1)]
public class ObstacleData : ScriptableObject
{
	public GameObject obstaclePrefab;
	public Mesh mesh;
	public Vector2 scaleRange = new Vector2(1.0f, 1.0f);
	public EObstacleMobility mobility;
  public EObstacleCollisionShape collisionShape;
	public float YawRotationRange = 360.0f;
	public EObstacleLayerMask obstacleLayerMask = EObstacleLayerMask.StaticBlocking;
	public GameObject destructablePrefab;
}
