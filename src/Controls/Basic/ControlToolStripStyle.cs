/*
 * Three tool strip looks, numbered from zero; Flat is the default value.
 */
namespace utilUIDotNet.Controls.Basic
{
    public enum ControlToolStripStyle
    {
        Flat,
        RaisedSquare,
        SunkRound
    }

}
