using PureMVC.Patterns;

/// <summary>Starts PureMVC in the process that shows the menu.</summary>
public static class App
{
    public const string STARTUP = "startup";

    public static void Launcher()
    {
        Facade facade = Facade.Instance;
        facade.RegisterProxy(new PlayerDataProxy());
        facade.RegisterCommand(STARTUP, typeof(StartUpCommand));
        facade.SendNotification(STARTUP);
    }
}
