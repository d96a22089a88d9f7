/// <summary>
/// Lists three obstacle collision shapes, with Sphere as the default value.
/// </summary>
public enum EObstacleCollisionShape
{
	Sphere,
	Capsule,
	Box,
}
