/*
 * Four move positions numbered 0 to 3; None is the default value.
 */
namespace utilUIDotNet.UserControls
{
    public enum MoveItem
    {

        None,
        Top,
        Bottom,
        Normal

    }

}
