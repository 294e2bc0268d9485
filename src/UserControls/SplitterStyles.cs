/*
 * Three splitter looks numbered from zero; None is the default value.
 */
namespace utilUIDotNet.UserControls
{
    public enum SplitterStyles
    {
        None,
        Dot,
        Solid
    }

}
