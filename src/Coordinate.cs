/// <summary>
/// Whole-number grid position of a ground tile: x along world X, y along world Z.
/// </summary>
[System.Serializable]
public struct Coordinate : System.IEquatable<Coordinate>
{
    public int x;
    public int y;

    public Coordinate(int _x, int _y)
    {
        x = _x;
        y = _y;
    }

    /// <summary>
    /// Adds component by component: (2, 3) + (1, -1) = (3, 2).
    /// </summary>
    public static Coordinate operator +(Coordinate a, Coordinate b)
    {
        return new Coordinate(a.x + b.x, a.y + b.y);
    }

    public static bool operator ==(Coordinate a, Coordinate b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Coordinate a, Coordinate b)
    {
        return !(a == b);
    }

    public bool Equals(Coordinate other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is Coordinate other && this == other;
    }

    /// <summary>
    /// Hashes the same two fields that == compares, so equal coordinates hash alike and work as
    /// Dictionary or HashSet keys.
    /// </summary>
    public override int GetHashCode()
    {
        return System.HashCode.Combine(x, y);
    }
}
