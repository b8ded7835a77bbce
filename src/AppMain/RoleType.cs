namespace AppMain
{
    // The numbers are stored in the scene cache; the names travel as text.
    public enum RoleType
    {
        Null = -1,
        Default = 0,
        Custom = 1,
        Live2D = 2,
        VRM = 3,
        MMD = 4
    }

    public enum TabIndex
    {
        Tab_Default,
        Tab_Custom,
        Tab_Live2D,
        Tab_VRM
    }

    // The role tab of user-imported 3D models, stored as SceneCache.tabIndex (same number as TabIndex.Tab_VRM).
    public enum TabType
    {
        Custom = 3
    }
}
