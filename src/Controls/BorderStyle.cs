/*
 * Four border looks, implicitly numbered from zero; None is the default value.
 */
namespace utilUIDotNet.Controls
{
    public enum BorderStyle
    {

        None,
        FixedSingle,
        Fixed3D,
        FixedColored

    }

}
