/// <summary>
/// Three weapon kinds, where Saw is the default zero value.
/// </summary>
public enum WeaponType
{
    Saw,
    CowCatcher,
    WreckingBall
}
