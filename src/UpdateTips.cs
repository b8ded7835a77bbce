/// <summary>
/// Update tip text ids, each enum member pinned to an explicit number.
/// </summary>
public class UpdateTips
{
    public enum TextId
    {
        Quit = 33,

        ErrorPleaseQuitGame = 42,

        Ignore = 43,

        Tip = 44
    }
}
