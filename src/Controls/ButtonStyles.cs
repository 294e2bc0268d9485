/*
 * Five button looks numbered 0 to 4; Flat is the default value.
 */
namespace utilUIDotNet.Controls
{
    public enum ButtonStyles
    {

        Flat,
        Popup,
        Standard,
        System,
        FlatWithoutBorders

    }

}
