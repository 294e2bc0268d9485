/*
 * Seven tool strip item kinds numbered 0 to 6; None is the default.
 */
namespace utilUIDotNet.Controls.Basic
{
    public enum ToolStripItemType
    {

        None,
        Button,
        ToggleButton,
        DropdownButton,
        Combobox,
        SplitButton,
        Separator

    }

}
