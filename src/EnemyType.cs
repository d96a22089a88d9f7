/// <summary>
/// Two enemy kinds, where NormalEnemy is the default zero value.
/// </summary>
public enum EnemyType
{
    NormalEnemy,
    LargeEnemy
}
