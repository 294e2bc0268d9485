/*
 * Holds one set of colours keyed by StyleKey, each instance starting from its own copy of the
 * defaults below. Get reads a colour and Set replaces one; StyleChangedHandler is the shape of a
 * notification that passes the style that changed.
 */
using System.Collections.Generic;
using System.Drawing;

namespace utilUIDotNet.Util
{
    /// <summary>
    /// The colours of a look. utilUI.VisualStyle holds the current one and tells when it changes.
    /// </summary>
    public class VisualStyle
    {
        /// <summary>
        /// The keys mostly come in dark and light pairs that form the two ends of a gradient.
        /// </summary>
        public enum StyleKey
        {
            Bar_GradientDark,
            Bar_GradientLight,
            Highlight_GradientDark,
            Highlight_GradientLight,
            ToolBar_GradientDark,
            ToolBar_GradientLight,
            TaskGroup_Caption_Gradient1,
            TaskGroup_Caption_Gradient2,
            TaskGroup_Caption_Text
        }

        public delegate void StyleChangedHandler(VisualStyle style);

        /// <summary>
        /// All nine keys have an entry, so Get succeeds for every defined key. A number cast to
        /// StyleKey outside the enum throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<StyleKey, Color> colors = new Dictionary<StyleKey, Color>
        {
            { StyleKey.Bar_GradientDark, Color.FromArgb(214, 219, 233) },
            { StyleKey.Bar_GradientLight, Color.FromArgb(240, 242, 247) },
            { StyleKey.Highlight_GradientDark, Color.FromArgb(153, 204, 255) },
            { StyleKey.Highlight_GradientLight, Color.FromArgb(229, 243, 255) },
            { StyleKey.ToolBar_GradientDark, Color.FromArgb(220, 224, 235) },
            { StyleKey.ToolBar_GradientLight, Color.FromArgb(250, 250, 252) },
            { StyleKey.TaskGroup_Caption_Gradient1, Color.FromArgb(250, 250, 252) },
            { StyleKey.TaskGroup_Caption_Gradient2, Color.FromArgb(220, 224, 235) },
            { StyleKey.TaskGroup_Caption_Text, Color.FromArgb(30, 57, 91) },
        };

        public Color Get(StyleKey key)
        {
            return colors[key];
        }

        /// <summary>
        /// Changes only this instance, and nothing here announces the change.
        /// </summary>
        public void Set(StyleKey key, Color color)
        {
            colors[key] = color;
        }
    }
}
