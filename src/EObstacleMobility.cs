/// <summary>
/// Three obstacle mobility kinds, where Static is the default value.
/// </summary>
public enum EObstacleMobility
{
	Static,
	Destructable,
	Simulated,
}
