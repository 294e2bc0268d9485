using System;
using System.Drawing;
using System.Windows.Forms;
using utilUI;

namespace utilUIDotNet.Controls.Basic
{
    /// <inheritdoc />
    /// <summary>
    /// Represents a <see cref="T:System.Windows.Forms.ToolStrip" />, <see cref="T:System.Windows.Forms.MenuStrip" />,  <see cref="T:System.Windows.Forms.ContextMenuStrip" />, and <see cref="T:System.Windows.Forms.StatusStrip" />.
    /// </summary>
    public class ControlToolStripColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// The dark highlighting color.
        /// </summary>
        private Color highlightingColorDark;
        /// <summary>
        /// The light highlighting color.
        /// </summary>
        private Color highlightingColorLight;
        /// <summary>
        /// The dark tool strip color.
        /// </summary>
        private Color toolStripColorDark;
        /// <summary>
        /// The light tool strip color.
        /// </summary>
        private Color toolStripColorLight;
        /// <summary>
        /// The dark docking bar color.
        /// </summary>
        private Color dockingBarColorDark;
        /// <summary>
        /// The light docking bar color.
        /// </summary>
        private Color dockingBarColorLight;
        /// <summary>
        /// The highlighting color border.
        /// </summary>
        private Color highlightingColorBorder;
        /// <summary>
        /// The selected color border.
        /// </summary>
        private Color selectedColorBorder;
        /// <summary>
        /// The dark selected color.
        /// </summary>
        private Color selectedColorDark;
        /// <summary>
        /// The light selected color.
        /// </summary>
        private Color selectedColorLight;
        /// <summary>
        /// The checked color border.
        /// </summary>
        private Color checkedColorBorder;
        /// <summary>
        /// The dark checked color.
        /// </summary>
        private Color checkedColorDark;
        /// <summary>
        /// The light checked color.
        /// </summary>
        private Color checkedColorLight;
        /// <summary>
        /// The text color of the drop-down back.
        /// </summary>
        private Color dropDownBackColorText;
        /// <summary>
        /// The image color of the drop-down back.
        /// </summary>
        private Color dropDownBackColorImage;
        /// <summary>
        /// The menu items checked color.
        /// </summary>
        private Color menuItemColorChecked;
        /// <summary>
        /// Background of a checked menu item that is also selected; assigned only by
        /// UpdateToolStripStyleColors.
        /// </summary>
        private Color menuItemColorCheckedSelected;
        /// <summary>
        /// Base and highlight colour for checked items; in SunkRound it is also the base for the
        /// other two checked menu colours.
        /// </summary>
        private Color menuItemColorCheckedBorder;

        /// <summary>
        /// Defaults to SunkRound in the constructor.
        /// </summary>
        private ControlToolStripStyle toolStripStyle;
        /// <summary>
        /// Gets or sets the tool strip style.
        /// </summary>
        /// <value>
        /// The tool strip style.
        /// </value>
        public ControlToolStripStyle ToolStripStyle
        {
            get { return toolStripStyle; }
            set
            {
                toolStripStyle = value;
                // Recomputes every derived shade, so style and colours may be set in any order.
                // The final derived values depend only on the last style, highlighting and tool
                // strip colours.
                UpdateToolStripStyleColors();
            }
        }

        /// <summary>
        /// Dark color for highlighting.
        /// </summary>
        public Color HighlightingColorDark
        {
            set
            {
                // Every recomputing setter rebuilds all derived colours, not just those based on
                // this one.
                highlightingColorDark = value;
                UpdateToolStripStyleColors();
            }
        }

        /// <summary>
        /// Light color for highlighting.
        /// </summary>
        public Color HighlightingColorLight
        {
            set
            {
                highlightingColorLight = value;
                UpdateToolStripStyleColors();
            }
        }

        /// <summary>
        /// Dark color for toolstrips.
        /// </summary>
        public Color ToolStripColorDark
        {
            set
            {
                // Matters only outside SunkRound, where the recompute copies the tool strip
                // colours into the drop-down backgrounds.
                toolStripColorDark = value;
                UpdateToolStripStyleColors();
            }
        }

        /// <summary>
        /// Light color for toolstrips.
        /// </summary>
        public Color ToolStripColorLight
        {
            set
            {
                toolStripColorLight = value;
                UpdateToolStripStyleColors();
            }
        }

        /// <summary>
        /// Dark color for dockingbars.
        /// </summary>
        public Color DockingBarColorDark
        {
            // Does not recompute, because no derived colour is built from the docking bar colours.
            set { dockingBarColorDark = value; }
        }

        /// <summary>
        /// Light color for dockingbars.
        /// </summary>
        public Color DockingBarColorLight
        {
            set { dockingBarColorLight = value; }
        }

        /// <summary>
        /// Color of the dropdown menu text background.
        /// </summary>
        public Color DropDownBackColorText
        {
            // Setter only; the value is read back through ToolStripDropDownBackground. Any later
            // recompute overwrites it, so set it after the style, highlighting and tool strip
            // colours.
            set
            {
                dropDownBackColorText = value;
            }
        }

        /// <summary>
        /// Color of the dropdown menu image background.
        /// </summary>
        public Color DropDownBackColorImage
        {
            // Setter only; the value is read back through the ImageMargin gradient members. Any
            // later recompute overwrites it, so set it after the style, highlighting and tool
            // strip colours.
            set
            {
                dropDownBackColorImage = value;
            }
        }

        /// <summary>
        /// Border color for highlighting; based upon HighlightingColorDark.
        /// </summary>
        private Color HighlightingColorBorder
        {
            // Returns the cached value from the last recompute, not a fresh derivation from
            // highlightingColorDark.
            get
            {
                return highlightingColorBorder;
            }
        }
        /// <summary>
        /// Border color for selected area; based upon HighlightingColorBorder.
        /// </summary>
        private Color SelectedColorBorder
        {
            get
            {
                return selectedColorBorder;
            }
        }
        /// <summary>
        /// Dark color for selected area.
        /// </summary>
        private Color SelectedColorDark
        {
            get
            {
                return selectedColorDark;
            }
        }
        /// <summary>
        /// Light color for selected area; based upon HighlightingColorLight.
        /// </summary>
        private Color SelectedColorLight
        {
            get
            {
                return selectedColorLight;
            }
        }
        /// <summary>
        /// Color of control dark.
        /// </summary>
        private Color ControlColorDark
        {
            get
            {
                // Follows the Windows system palette whatever UseSystemColors is set to.
                return SystemColors.ControlDark;
            }
        }
        /// <summary>
        /// Color of control light.
        /// </summary>
        private Color ControlColorLight
        {
            get
            {
                return SystemColors.ControlLight;
            }
        }
        /// <summary>
        /// red.
        /// </summary>
        private Color red
        {
            get { return Color.Red; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="T:utilUIDotNet.Controls.Basic.ControlToolStripColorTable"></see> class.
        /// </summary>
        public ControlToolStripColorTable() : base()
        {
            // Members of the base table that are not overridden here then come from its own
            // palette rather than from SystemColors.
            UseSystemColors = false;
            // UpdateToolStripStyleColors is not called here. Every derived colour stays at
            // default(Color) until one of the recomputing setters runs.
            toolStripStyle = ControlToolStripStyle.SunkRound;
        }

        /// <summary>
        /// Updates the tool strip style colors.
        /// </summary>
        private void UpdateToolStripStyleColors()
        {
            // In every style other than SunkRound, the drop-down text and image backgrounds track
            // the tool strip colours: ToolStripGradientEnd returns toolStripColorDark and
            // ToolStripGradientBegin returns toolStripColorLight. The checked menu colours all
            // collapse to highlightingColorLight.
            if (toolStripStyle != ControlToolStripStyle.SunkRound)
            {
                // Reads through the overrides, so any change to those getters also changes the
                // drop-down backgrounds.
                dropDownBackColorText = this.ToolStripGradientEnd;
                dropDownBackColorImage = this.ToolStripGradientBegin;
                menuItemColorCheckedBorder = highlightingColorLight;
                menuItemColorChecked = highlightingColorLight;
                menuItemColorCheckedSelected = highlightingColorLight;
            }
            else if (toolStripStyle == ControlToolStripStyle.SunkRound)
            {
                // In SunkRound, drop-downs are plain white and checked menu items use a fixed
                // orange base. The tool strip colours have no effect here.
                dropDownBackColorText = Color.White;
                dropDownBackColorImage = Color.White;
                menuItemColorCheckedBorder = Color.Orange;
                // Derived from menuItemColorCheckedBorder, so that field must be assigned first.
                menuItemColorChecked = Colors.TransformHSV(menuItemColorCheckedBorder, 1.10f, 0.2f, 1.20f);
                // Uses the same arguments as the line above, so in SunkRound a checked item looks
                // the same whether or not it is selected.
                menuItemColorCheckedSelected = Colors.TransformHSV(menuItemColorCheckedBorder, 1.10f, 0.2f, 1.20f);

            }
            // This line and the next use identical factors, so the selected and checked light
            // shades are always equal.
            selectedColorLight = Colors.TransformHSV(highlightingColorLight, 1.0f, 1.5f, 1.0f);
            checkedColorLight = Colors.TransformHSV(highlightingColorLight, 1.0f, 1.5f, 1.0f);

            // Selected and checked dark shades differ only in the second factor, 1.2 against 1.5.
            selectedColorDark = Colors.TransformHSV(highlightingColorDark, 1.0f, 1.2f, 1.0f);
            checkedColorDark = Colors.TransformHSV(highlightingColorDark, 1.0f, 1.5f, 1.0f);
            // Must run before the two border lines below, because both derive from
            // highlightingColorBorder. Swapping them would build those borders from the previous
            // call's value.
            highlightingColorBorder = Colors.TransformHSV(highlightingColorDark, 1.0f, 1.0f, 0.98f);

            // Selected and checked borders share the last factor, 0.8, and differ in the first
            // two.
            selectedColorBorder = Colors.TransformHSV(highlightingColorBorder, 0.9f, 1.50f, 0.8f);

            checkedColorBorder = Colors.TransformHSV(highlightingColorBorder, 0.7f, 1.70f, 0.8f);

        }

        /// <summary>
        /// Gets the border color of selected button.
        /// </summary>
        public override Color ButtonSelectedHighlightBorder
        {
            // Derived colour; remains default(Color) until a recomputing setter has run.
            get { return highlightingColorBorder; }
        }

        /// <summary>
        /// Gets the border color of a pressed button.
        /// </summary>
        public override Color ButtonPressedBorder
        {
            get { return selectedColorBorder; }
        }


        /// <summary>
        /// Gets the starting color of the gradient used when the button is pressed.
        /// </summary>
        public override Color ButtonPressedGradientBegin
        {
            get { return selectedColorDark; }
        }

        /// <summary>
        /// Gets the middle tone of the gradient used when the button is pressed.
        /// </summary>
        public override Color ButtonPressedGradientMiddle
        {
            get { return selectedColorDark; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used when the button is pressed.
        /// </summary>
        public override Color ButtonPressedGradientEnd
        {
            // The pressed gradient runs from the dark selected shade into the light one.
            get { return selectedColorLight; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used when the button is selected.
        /// </summary>
        public override Color ButtonSelectedGradientBegin
        {
            // Raw highlighting colour as set by the caller, not a derived shade.
            get { return highlightingColorDark; }
        }

        /// <summary>
        /// Gets the middle tone of the gradient used when the button is selected.
        /// </summary>
        public override Color ButtonSelectedGradientMiddle
        {
            get { return highlightingColorDark; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used when the button is selected.
        /// </summary>
        public override Color ButtonSelectedGradientEnd
        {
            get { return highlightingColorLight; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used when the button is checked.
        /// </summary>
        public override Color ButtonCheckedGradientBegin
        {
            // The checked gradient uses the 1.5 saturation-step shades rather than the 1.2 ones
            // used for pressed buttons.
            get { return checkedColorDark; }
        }

        /// <summary>
        /// Gets the middle color of the gradient used when the button is checked.
        /// </summary>
        public override Color ButtonCheckedGradientMiddle
        {
            get { return checkedColorDark; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used when the button is checked.
        /// </summary>
        public override Color ButtonCheckedGradientEnd
        {
            get { return checkedColorLight; }
        }

        /// <summary>
        /// Gets the border color to use with the button when the button is checked. 
        /// </summary>
        public override Color ButtonCheckedHighlightBorder
        {
            get { return checkedColorBorder; }
        }

        /// <summary>
        /// Gets the border color to use with a <see cref="T:System.Windows.Forms.MenuStrip" /> control.
        /// </summary>
        public override Color MenuBorder
        {
            // Menu and tool strip borders both use the dark docking bar colour.
            get { return dockingBarColorDark; }
        }

        /// <summary>
        /// Gets the starting color of the background of the <see cref="T:System.Windows.Forms.ToolStripDropDown" /> control.
        /// </summary>
        public override Color ToolStripDropDownBackground
        {
            // Set by style: white in SunkRound, otherwise toolStripColorDark, unless overwritten
            // directly after the last recompute.
            get { return this.dropDownBackColorText; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used when a top-level <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is pressed.
        /// </summary>
        public override Color MenuItemPressedGradientBegin
        {
            // All three pressed stops return the same colour, so a pressed top-level item is
            // filled flat rather than with a gradient.
            get { return highlightingColorLight; }
        }

        /// <summary>
        /// Gets the middle color of the gradient used when a top-level <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is pressed.
        /// </summary>
        public override Color MenuItemPressedGradientMiddle
        {
            get { return highlightingColorLight; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used when a top-level <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is pressed.
        /// </summary>
        public override Color MenuItemPressedGradientEnd
        {
            get { return highlightingColorLight; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used when the <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is selected.
        /// </summary>
        public override Color MenuItemSelectedGradientBegin
        {
            get { return highlightingColorDark; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used when the <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is selected.
        /// </summary>
        public override Color MenuItemSelectedGradientEnd
        {
            get { return highlightingColorLight; }
        }

        /// <summary>
        /// Gets the color to use to fill the the <see cref="T:System.Windows.Forms.ToolStripMenuItem" />.
        /// </summary>
        public override Color MenuItemSelected
        {
            get { return highlightingColorDark; }
        }
        /// <summary>
        /// Gets the color to use to render borders around the <see cref="T:System.Windows.Forms.ToolStripMenuItem" />.
        /// </summary>
        public override Color MenuItemBorder
        {
            // Goes through the private property, which returns the same field that
            // ButtonSelectedHighlightBorder returns.
            get { return HighlightingColorBorder; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used in the image margin of a <see cref="T:System.Windows.Forms.ToolStripDropDownMenu" />.
        /// </summary>
        public override Color ImageMarginGradientBegin
        {
            // Begin, middle and end all return one colour, so the image margin is drawn flat.
            get { return this.dropDownBackColorImage; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used in the image margin (overflow portion) of a <see cref="T:System.Windows.Forms.ToolStripDropDownMenu" />.
        /// </summary>
        public override Color ImageMarginGradientEnd
        {
            get { return this.dropDownBackColorImage; }
        }

        /// <summary>
        /// Gets the middle color of the gradient used in the image margin of a <see cref="T:System.Windows.Forms.ToolStripDropDownMenu" />.
        /// </summary>
        public override Color ImageMarginGradientMiddle
        {
            get { return this.dropDownBackColorImage; }
        }

        /// <summary>
        /// Gets the solid color to use when the <see cref="P:System.Windows.Forms.ProfessionalColorTable.UseSystemColors" /> property is true.
        /// </summary>
        public override Color CheckBackground
        {
            // In SunkRound this is the transformed orange; in the other styles it is
            // highlightingColorLight.
            get { return this.menuItemColorChecked; }
        }

        /// <summary>
        /// Gets the solid color to use when a <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is selected and the <see cref="P:System.Windows.Forms.ProfessionalColorTable.UseSystemColors" /> property is true.
        /// </summary>
        public override Color CheckSelectedBackground
        {
            get { return this.menuItemColorCheckedSelected; }
        }

        /// <summary>
        /// Gets the solid color used when the button is checked.
        /// </summary>
        public override Color ButtonCheckedHighlight
        {
            // In SunkRound this is plain orange; in the other styles it is highlightingColorLight.
            get { return this.menuItemColorCheckedBorder; }
        }

        /// <summary>
        /// Gets the solid color to use when a <see cref="T:System.Windows.Forms.ToolStripMenuItem" /> is pressed and the <see cref="P:System.Windows.Forms.ProfessionalColorTable.UseSystemColors" /> property is true.
        /// </summary>
        public override Color CheckPressedBackground
        {
            get { return Color.Empty; }
        }

        /// <summary>
        /// Gets the border color to use with a selected <see cref="T:System.Windows.Forms.ToolStripMenuItem" />.
        /// </summary>
        public override Color ButtonSelectedBorder
        {
            get { return Color.Empty; }
        }

        /// <summary>
        /// Gets the dark border color to use to render grip lines.
        /// </summary>
        public override Color GripDark
        {
            // Grip and separator colours come from SystemColors, so they follow the Windows theme
            // rather than the configured colours.
            get { return this.ControlColorDark; }
        }

        /// <summary>
        /// Gets the light border color to use to render grip lines.
        /// </summary>
        public override Color GripLight
        {
            get { return this.ControlColorLight; }
        }

        /// <summary>
        /// Gets the dark border color to use to render <see cref="T:System.Windows.Forms.ToolStripSeparator" /> controls.
        /// </summary>
        public override Color SeparatorDark
        {
            get { return this.ControlColorDark; }
        }

        /// <summary>
        /// Gets the light border color to use to render <see cref="T:System.Windows.Forms.ToolStripSeparator" /> controls.
        /// </summary>
        public override Color SeparatorLight
        {
            get { return ControlColorLight; }
        }

        /// <summary>
        /// Gets the border color to use with a <see cref="T:System.Windows.Forms.ToolStrip" /> control.
        /// </summary>
        public override Color ToolStripBorder
        {
            get { return dockingBarColorDark; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used when the <see cref="T:System.Windows.Forms.ToolStripOverflowButton" /> is pressed.
        /// </summary>
        public override Color OverflowButtonGradientBegin
        {
            get { return dockingBarColorDark; }
        }

        /// <summary>
        /// Gets the middle color of the gradient used when the <see cref="T:System.Windows.Forms.ToolStripOverflowButton" /> is pressed.
        /// </summary>
        public override Color OverflowButtonGradientMiddle
        {
            get { return dockingBarColorDark; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used when the <see cref="T:System.Windows.Forms.ToolStripOverflowButton" /> is pressed.
        /// </summary>
        public override Color OverflowButtonGradientEnd
        {
            get { return dockingBarColorDark; }
        }

        /// <summary>
        /// Gets the starting color of gradient in the <see cref="T:System.Windows.Forms.ToolStrip" />.
        /// </summary>
        public override Color ToolStripGradientBegin
        {
            get
            {
                // The tool strip gradient runs light to dark, with the middle and end both dark.
                return toolStripColorLight;
            }
        }

        /// <summary>
        /// Gets the middle color of gradient in the <see cref="T:System.Windows.Forms.ToolStrip" />.
        /// </summary>
        public override Color ToolStripGradientMiddle
        {
            get
            {
                return toolStripColorDark;
            }
        }

        /// <summary>
        /// Gets the end color of gradient in the <see cref="T:System.Windows.Forms.ToolStrip" />.
        /// </summary>
        public override Color ToolStripGradientEnd
        {
            get
            {
                return toolStripColorDark;
            }
        }

        /// <summary>
        /// Gets the starting color of gradient in the <see cref="T:System.Windows.Forms.ToolStripPanel" />.
        /// </summary>
        public override Color ToolStripPanelGradientBegin
        {
            // Panel and content panel gradients are flat in the dark tool strip colour.
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the ending color of gradient in the <see cref="T:System.Windows.Forms.ToolStripPanel" />.
        /// </summary>
        public override Color ToolStripPanelGradientEnd
        {
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the ending color of gradient in the <see cref="T:System.Windows.Forms.ToolStripContentPanel" />.
        /// </summary>
        public override Color ToolStripContentPanelGradientEnd
        {
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the starting color of gradient in the <see cref="T:System.Windows.Forms.ToolStripContentPanel" />.
        /// </summary>
        public override Color ToolStripContentPanelGradientBegin
        {
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used in the <see cref="T:System.Windows.Forms.StatusStrip" />.
        /// </summary>
        public override Color StatusStripGradientBegin
        {
            // The status strip gradient runs light to dark, like the tool strip.
            get { return toolStripColorLight; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used in the <see cref="T:System.Windows.Forms.StatusStrip" />.
        /// </summary>
        public override Color StatusStripGradientEnd
        {
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used in the <see cref="T:System.Windows.Forms.MenuStrip" />.
        /// </summary>
        public override Color MenuStripGradientBegin
        {
            // The menu strip is flat in the dark tool strip colour.
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used in the <see cref="T:System.Windows.Forms.MenuStrip" />.
        /// </summary>
        public override Color MenuStripGradientEnd
        {
            get { return toolStripColorDark; }
        }

        /// <summary>
        /// Gets the solid color used when the button is pressed.
        /// </summary>
        public override Color ButtonPressedHighlight
        {
            // Returns the fixed colour from the red property, whatever colours have been
            // configured.
            get { return red; }
        }

        /// <summary>
        /// Gets the solid color used when the button is selected.
        /// </summary>
        public override Color ButtonSelectedHighlight
        {
            get { return red; }
        }

        /// <summary>
        /// Gets the border color to use with a pressed button.
        /// </summary>
        public override Color ButtonPressedHighlightBorder
        {
            get { return red; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used in the <see cref="P:System.Windows.Forms.ToolStripContainer.RightToolStripPanel" />, <see cref="P:System.Windows.Forms.ToolStripContainer.LeftToolStripPanel" />, <see cref="P:System.Windows.Forms.ToolStripContainer.BottomToolStripPanel" />, or <see cref="P:System.Windows.Forms.ToolStripContainer.TopToolStripPanel" />.
        /// </summary>
        public override Color RaftingContainerGradientBegin
        {
            get { return red; }
        }

        /// <summary>
        /// Gets the ending color of the gradient used in the <see cref="P:System.Windows.Forms.ToolStripContainer.RightToolStripPanel" />, <see cref="P:System.Windows.Forms.ToolStripContainer.LeftToolStripPanel" />, <see cref="P:System.Windows.Forms.ToolStripContainer.BottomToolStripPanel" />, or <see cref="P:System.Windows.Forms.ToolStripContainer.TopToolStripPanel" />.
        /// </summary>
        public override Color RaftingContainerGradientEnd
        {
            get { return red; }
        }

        /// <summary>
        /// Gets the starting color of the gradient used in the image margin of a <see cref="T:System.Windows.Forms.ToolStripDropDownMenu" /> when an item is revealed.
        /// </summary>
        public override Color ImageMarginRevealedGradientBegin
        {
            get { return red; }
        }
    }
}
