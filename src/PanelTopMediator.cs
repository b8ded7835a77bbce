using PureMVC.Patterns;

// The top bar (Panel_top); no notification addresses it.
public class PanelTopMediator : Mediator
{
    public new const string NAME = "PanelTopMediator";

    public PanelTopMediator(object viewComponent) : base(NAME, viewComponent)
    {
    }
}
