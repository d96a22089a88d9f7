/// <summary>
/// Lists steering behaviours, where NONE is both first and the default value.
/// </summary>
enum EBEHAVIOUR
{
    NONE,
    SEEK,
    FLEE,
    ARRIVE,
    PURSUIT,
    EVADE,
    WANDER,
    SEPARATION,
    ALIGNMENT,
    COHESION,
    FLOCK,
    FOLLOW_LEADER
}
