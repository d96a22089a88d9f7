/// <summary>
/// Four obstacle categories carrying explicit integer values 10 through 13.
/// </summary>
public enum EObstacleLayerMask
{
	StaticBlocking = 10,
	DynamicBlocking = 11,
	PlayerTrigger = 12,
	EnemyTrigger = 13,
}
