/// <summary>
/// Five game states, where NoUI is first and the default value.
/// </summary>
public enum E_GameState
{
    NoUI,
    Intro,
    Playing,
    Paused,
    GameOver
}
