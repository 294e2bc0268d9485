using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.Controls.Basic
{
    /// <summary>
    /// Baseclass for all ToolStripItem related data
    /// </summary>
    public class ControlToolStripItemData
    {
        /// <summary>
        /// Item Type of ToolStripItem
        /// </summary>
        protected ToolStripItemType type;

        /// <summary>
        /// Will be called when, after item is processed, an ItemClicked event is being raised
        /// </summary>
        public Action<ControlToolStripItemData> Clicked { get; set; }

        /// <summary>
        /// Will be called when a ToolStripItem needs to be enabled
        /// </summary>
        public Predicate<ControlToolStripItemData> CanExecute { get; set; }

        /// <summary>
        /// Item Type that defines how the item should be processed inside the toolstrip
        /// </summary>
        public ToolStripItemType Type { get { return type; } }

        /// <summary>
        /// Id of the command associate with this ToolStripItem
        /// </summary>
        public int Command { get { return command; } }

        /// <summary>
        /// Id of the group this ToolStripItem is assigned to
        /// </summary>
        public int GroupId { get { return group; } set { group = value; } }

        /// <summary>
        /// Is ToolStripItem visible
        /// </summary>
        public bool Visible { get { return visible; } set { visible = value; } }

        // if true, ToolStripItem is enabled
        bool enabled;

        /// <summary>
        /// Is ToolStripItem enabled
        /// </summary>
        public bool Enabled 
        {
            get
            {
                // While a CanExecute predicate is set, it decides the result and the value stored
                // through the setter is ignored. The stored flag only counts when CanExecute is
                // null.
                if (CanExecute != null)
                    return CanExecute(this);

                return enabled;
            }

            set
            {
                // The value is stored even while CanExecute is set, so it takes effect again once
                // the predicate is cleared.
                enabled = value;
            }
        }

        // indicates if ToolStripItem is visible or not
        bool visible;

        // the ToolStripItem's command id
        int command;

        // the ToolStripItem's group id
        int group;

        
        // the ToolStripItem to handle
        ToolStripItem toolStripItem;

        /// <summary>
        /// Returns the ToolStripItem for this data
        /// </summary>
        public ToolStripItem Item { get { return toolStripItem; } set { toolStripItem = value; } }



        /// <summary>
        /// Constructs a ToolStripItemData, which is not associate with any command
        /// </summary>
        public ControlToolStripItemData() : this(-1)
        {

        }

        /// <summary>
        /// Constructor to create a ToolStripItemData associated with a special command.
        /// </summary>
        /// <param name="command">Command associated with this ToolStripItem</param>
        public ControlToolStripItemData(int command) : this(command, null, null)
        { 
        }

        /// <summary>
        /// Constructor to create a ToolStripItemData associated with a special command.
        /// </summary>
        /// <param name="command">Command associated with this ToolStripItem</param>
        public ControlToolStripItemData(int command, Action<ControlToolStripItemData> clicked, Predicate<ControlToolStripItemData> canExecute)
        {
            // Each derived constructor runs after this one and overwrites type, so the most
            // derived constructor decides the final ToolStripItemType. None remains only for a
            // plain ControlToolStripItemData.
            type = ToolStripItemType.None;
            // The parameterless constructor passes -1 here, meaning the item is not associated
            // with any command.
            this.command = command;

            // default setup
            group = -1;
            // New items start visible and enabled, with no group (-1) and no ToolStripItem
            // attached until Item is set.
            visible = true;
            enabled = true;
            toolStripItem = null;

            // Either delegate may be null; the shorter constructors pass null for both.
            Clicked = clicked;
            CanExecute = canExecute;
        }

    }

   

    /// <summary>
    /// Represents a ToolStripItem with ToolStripItemType.Separator
    /// </summary>
    public class ControlToolStripSeparatorData : ControlToolStripItemData
    {

        /// <summary>
        /// Constructs an instance of ToolStripSeparatorData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        public ControlToolStripSeparatorData(int command) : base( command)
        {
            type = ToolStripItemType.Separator;
        }
    }

    /// <summary>
    /// Base class for all Buttons inside a ToolStrip
    /// </summary>
    public class ControlToolStripButtonData : ControlToolStripItemData
    {
        /// <summary>
        /// Text displayed in the ToolStripButton
        /// </summary>
        protected string text;

        /// <summary>
        /// Tooltip text for the ToolStripButton
        /// </summary>
        protected string toolTip;

        /// <summary>
        /// Image displayed as icon for the ToolStripButton
        /// </summary>
        protected Image image;

        /// <summary>
        /// Tooltip text for the ToolStripButton
        /// </summary>
        public string ToolTip { get { return toolTip; } }

        /// <summary>
        /// Icon for the ToolStripButton
        /// </summary>
        public Image Image { get { return image; } }

        /// <summary>
        /// Text displayed in the ToolStripButton
        /// </summary>
        public string Text { get { return text; } }

        /// <summary>
        /// Constructs an instance of ToolStripButtonData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        public ControlToolStripButtonData( int command, Image image, string text, string toolTip) : this(command, image, text, toolTip, null, null)
        {
        }

        /// <summary>
        /// Constructs an instance of ToolStripButtonData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="clicked"></param>
        /// <param name="canExecute"></param>
        public ControlToolStripButtonData(int command, Image image, string text, string toolTip, Action<ControlToolStripItemData> clicked, Predicate<ControlToolStripItemData> canExecute) : base(command, clicked, canExecute)
        { 
            // The image is kept by reference and disposed by the finalizer below, so from here on
            // this object owns it.
            this.image = image;
            this.toolTip = toolTip;

            this.text = text;
            // This replaces the None set by the base constructor. The toggle, dropdown and split
            // constructors overwrite it again after this runs.
            type = ToolStripItemType.Button;
        }

        /// <summary>
        /// Disposes the image.
        /// </summary>
        ~ControlToolStripButtonData()
        {
            // This runs on the finalizer thread at some point after the object becomes
            // unreachable. An Image passed to more than one item is disposed along with this one.
            if (image != null)
                image.Dispose();
        }
    }

    /// <summary>
    /// Represents a ToolStripButtonItem with ToolStripItemType.ToggleButton
    /// which gets checked or unchecked when clicked
    /// </summary>
    public class ControlToolStripButtonToggleData : ControlToolStripButtonData
    {

        // Id of the Group all this Toggle belongs to
        int toggleId;

        /// <summary>
        /// Get/Set the Id of the Group this Toggle belongs to
        /// </summary>
        public int ToggleId { get { return toggleId; } set { toggleId = value; } }

        /// <summary>
        /// Indicates if the ToolStripButton is checked or unchecked
        /// </summary>
        public bool Checked { get { return isChecked; } set { isChecked = value; } }

        // indicates if the ToolStripButton ist checked or unchecked
        bool isChecked;

        /// <summary>
        /// Constructs an instance of ToolStripButtonToggleData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="toggleId"></param>
        /// <param name="isChecked"></param>
        public ControlToolStripButtonToggleData(int command, Image image, string text, string toolTip, int toggleId, bool isChecked) : this(command, image, text, toolTip, toggleId, isChecked, null, null)
        {
        }

        /// <summary>
        /// Constructs an instance of ToolStripButtonToggleData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="toggleId"></param>
        /// <param name="isChecked"></param>
        /// <param name="clicked"></param>
        /// <param name="canExecute"></param>
        public ControlToolStripButtonToggleData( int command, Image image, string text, string toolTip, int toggleId, bool isChecked, Action<ControlToolStripItemData> clicked, Predicate<ControlToolStripItemData> canExecute) : base(command, image, text, toolTip, clicked, canExecute)
        {
            this.toggleId = toggleId;

            // This replaces the Button type that the base constructor assigned.
            type = ToolStripItemType.ToggleButton;

            this.isChecked = isChecked;
        }
    }


    /// <summary>
    /// Base class for all ToolStripButton, which have a dropdown cotnrol associated
    /// </summary>
    public class ControlToolStripButtonDropdownData : ControlToolStripButtonData
    {

        // id of the group, all child items are assigned to
        int childGroupId;

        /// <summary>
        /// Get/Set the Id of the toolstrip item all child ToolStripItems are assigned to
        /// </summary>
        public int ChildGroupId { get { return childGroupId; } set { childGroupId = value; } }

        /// <summary>
        /// Constructs an instance of ToolStripButtonDropdownData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="childGroupId"></param>
        public ControlToolStripButtonDropdownData(int command, Image image, string text, string toolTip ,  int childGroupId) : base(command, image, text, toolTip)
        {
            // This constructor goes through the four-argument base constructor, so Clicked and
            // CanExecute start null and have to be assigned through the properties.
            this.childGroupId = childGroupId;

            type = ToolStripItemType.DropdownButton;
        }

    }


    /// <summary>
    /// Represents a ToolStripItem with ToolStripItemType.SplitButton
    /// </summary>
    public class ControlToolStripButtonSplitData : ControlToolStripButtonData
    {

        // id of the group, all child items are assigned to
        int childGroupId;

        // id of the child item, which should be used when the ToolStripButton itself is clicked
        int defaultChildId;

        /// <summary>
        /// Get/Set the Id of the child item, which should be the default for execution
        /// </summary>
        public int DefaultChildId { get { return defaultChildId; } set { defaultChildId = value; } }

        /// <summary>
        /// Get/Set the Id of the toolstrip item all child ToolStripItems are assigned to
        /// </summary>
        public int ChildGroupId { get { return childGroupId; } set { childGroupId = value; } }

        /// <summary>
        /// Constructs an instance of ToolStripButtonSplitData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="toolTip"></param>
        /// <param name="childGroupId"></param>
        public ControlToolStripButtonSplitData(int command, Image image, string text, string toolTip , int childGroupId) : base(command, image, text, toolTip)
        {
            // Clicked and CanExecute start null, as for dropdowns. DefaultChildId is not set here
            // and stays 0 until assigned.
            this.childGroupId = childGroupId;

            type = ToolStripItemType.SplitButton;
        }

    }

    /// <summary>
    /// Represents a ToolStripItem holding a ComboBox
    /// </summary>
    public class ControlToolStripComboBoxData : ControlToolStripItemData
    {

        // Index of teh item currently selected
        int selected;

        /// <summary>
        /// Index of the selected item
        /// </summary>
        public int Selected
        {
            get { return selected; }
            set { 
                // Values below zero or from Items.Count on are stored as -1, meaning nothing is
                // selected. SelectedItem then returns an empty string.
                if (value >= items.Count || value < 0)
                    selected = -1;
                else
                {
                    selected = value;
                }
            }
        }

        /// <summary>
        /// Item currently selected in the ComboBox
        /// </summary>
        public string SelectedItem
        {
            get
            {
                // This guards against -1 and against an index left past the end after entries were
                // removed through Items, since changing the list never revalidates selected.
                if (selected >= 0 && items.Count > selected)
                    return items[selected];

                return "";
            }
            set
            {
                // IndexOf yields -1 for text that is not in Items, which clears the selection.
                // With duplicate entries the first match wins.
                selected = Items.IndexOf(value);
            }
        }

        // Tooltip text for the ComboBox
        string toolTip;
        
        /// <summary>
        /// Tooltip text for the ComboBox
        /// </summary>
        public string ToolTip { get { return toolTip; } }

        // List of items inside the ComboBox
        List<string> items;

        /// <summary>
        /// List of items inside the ComboBox
        /// </summary>
        public List<string> Items
        {
            get
            {
                // This is the live list, not a copy. Adding or removing entries does not adjust
                // selected.
                return items;
            }
        }

        /// <summary>
        /// Constructs an instance of ToolStripComboBoxData with given parameters as data for it
        /// </summary>
        /// <param name="command"></param>
        /// <param name="toolTip"></param>
        public ControlToolStripComboBoxData(int command, string toolTip) : base(command)
        {
            items = new List<string>();
            this.toolTip = toolTip;
            // The index starts at 0 while the list is still empty, so the first item added becomes
            // the selection. Until then SelectedItem returns an empty string.
            selected = 0;

            type = ToolStripItemType.Combobox;
        }
    }
}
