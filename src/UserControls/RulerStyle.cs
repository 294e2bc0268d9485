/*
 * Two ruler looks; Lines is 0, Numbers is 1, default Lines.
 */
namespace utilUIDotNet.UserControls
{
    public enum RulerStyle
    {
        Lines,
        Numbers
    }

}
