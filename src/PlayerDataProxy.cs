/*
 * A PureMVC proxy under NAME with no data or methods of its own.
 */
using PureMVC.Patterns;

public class PlayerDataProxy : Proxy
{
    public new const string NAME = "PlayerDataProxy";

    public PlayerDataProxy() : base(NAME)
    {
    }
}
