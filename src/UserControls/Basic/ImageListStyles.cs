/*
 * Two image list looks; ImageAndText is 0 and the default value.
 */
namespace utilUIDotNet.UserControls.Basic
{
    public enum ImageListStyles
    {
        ImageAndText,
        OnlyImage
    }

}
