using System;

namespace utilUIDotNet.Forms
{
    /// <summary>
    /// Represents the filter type.
    /// </summary>
    [Flags]
    public enum ConfigState
    {
        /// <summary>
        /// Filters nothing from the form data items
        /// </summary>
        None = 0b0000000,

        /// <summary>
        /// Filters data items; Position, Size and WindowState
        /// </summary>
        All = 0b0000001,

        /// <summary>
        /// Filters only the form position
        /// </summary>
        Position = 0b0000010,

        /// <summary>
        /// Filters only the form size
        /// </summary>
        Size = 0b0000100,

        /// <summary>
        /// Filters only the form state; Maximized, Minimized, Normal
        /// </summary>
        WindowState = 0b0001000
    }

}
