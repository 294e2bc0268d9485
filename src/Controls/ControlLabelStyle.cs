/*
 * Three label looks numbered from zero; Standard is the default value.
 */
namespace utilUIDotNet.Controls
{
    public enum ControlLabelStyle
    {
        Standard,
        HorizontalLine,
        VerticalLine
    }

}
