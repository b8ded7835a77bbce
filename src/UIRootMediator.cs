using PureMVC.Patterns;

// Holds UI_root; RightMenu_manager finds it by NAME to parent its menus.
public class UIRootMediator : Mediator
{
    public new const string NAME = "UIRootMediator";

    public UIRootMediator(object viewComponent) : base(NAME, viewComponent)
    {
    }
}
