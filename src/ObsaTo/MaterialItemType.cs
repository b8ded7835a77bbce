// The kinds of material a download fetches: icon, resource package or cover image.
namespace ObsaTo
{
    public enum MaterialItemType
    {
        ICON,
        RES,
        COVER,
    }
}
