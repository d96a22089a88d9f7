/// <summary>
/// Sides of the car an attachment can be placed on.
/// </summary>
public enum AttachPointLocation
{
    Front,
    Left,
    Right,
    Back
}//enum AttachPointLocation
