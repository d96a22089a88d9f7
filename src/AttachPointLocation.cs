/// <summary>
/// Names eight attachment positions, with FrontLeft as the default value.
/// </summary>
public enum AttachPointLocation
{
    FrontLeft,
    FrontCenter,
    FrontRight,
    Left,
    Right,
    Rear,
    Back,
    Front
}//enum AttachPointLocation
