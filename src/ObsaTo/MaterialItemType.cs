// The kinds of material a download fetches: the resource package, or the cover image (which is also the icon).
namespace ObsaTo
{
    public enum MaterialItemType
    {
        RES,
        COVER,
        ICON = COVER,
    }
}
