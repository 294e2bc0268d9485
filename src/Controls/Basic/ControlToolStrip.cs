using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CutilDotNet.Util;

namespace utilUIDotNet.Controls.Basic
{
    /// <summary>
    /// Tool strip painted by the renderer that tool strips, context menus and flat buttons share,
    /// with a tooltip text of its own. Its items can be made from ControlToolStripItemData.
    /// </summary>
    [ToolboxItem(true)]
    public class ControlToolStrip : ToolStrip
    {
        /// <summary>
        /// The shared renderer. It follows VisualStyle.StyleChanged.
        /// </summary>
        public static readonly ControlToolStripRenderer SharedRenderer = new ControlToolStripRenderer(new ControlToolStripColorTable());

        private ToolTip tooltip;
        private string tooltipText;
        private readonly List<ControlToolStripItemData> itemDataList = new List<ControlToolStripItemData>();

        public ControlToolStrip()
        {
            this.Font = utilUI.Fonts.DefaultFont;
            this.Renderer = SharedRenderer;
            this.tooltipText = "";
            this.MouseHover += new EventHandler(ControlToolStrip_MouseHover);
            // IdleHandler.Idle is static and would keep this strip reachable. Dispose removes the
            // subscription.
            IdleHandler.Idle += new IdleHandler.IdleEventHandler(UpdateItems);
        }

        /// <summary>
        /// Registers with the container, so the strip is disposed along with it.
        /// </summary>
        public ControlToolStrip(IContainer container) : this()
        {
            container.Add(this);
        }

        [Browsable(true), Category("Design"), Description("Tooltip Text")]
        public string TooltipText
        {
            get { return this.tooltipText; }
            set
            {
                this.tooltipText = value ?? "";
                if (this.tooltipText.Length > 0 && this.tooltip == null)
                {
                    this.tooltip = new ToolTip();
                }
            }
        }

        /// <summary>
        /// Makes the item for the data by its Type and sets the data's Item to it. Data whose GroupId
        /// is the ChildGroupId of a drop-down or split button added before goes into its drop-down,
        /// buttons there as menu items.
        /// </summary>
        public ToolStripItem AddItem(ControlToolStripItemData data)
        {
            ToolStripDropDownItem parent = itemDataList.Where(d => data.GroupId != -1 && ChildGroupId(d) == data.GroupId)
                .Select(d => d.Item).OfType<ToolStripDropDownItem>().FirstOrDefault();
            switch (data.Type)
            {
                case ToolStripItemType.Separator:
                    data.Item = new ToolStripSeparator();
                    break;
                case ToolStripItemType.DropdownButton:
                    data.Item = new ControlToolStripDropDownButton();
                    break;
                case ToolStripItemType.SplitButton:
                    ControlToolStripButtonSplitData split = (ControlToolStripButtonSplitData)data;
                    data.Item = new ControlToolStripSplitButton();
                    // The button part runs the child whose Command is DefaultChildId.
                    ((ControlToolStripSplitButton)data.Item).ButtonClick += (sender, e) =>
                        ItemClick(itemDataList.FirstOrDefault(d => d.GroupId == split.ChildGroupId && d.Command == split.DefaultChildId));
                    break;
                case ToolStripItemType.Combobox:
                    ControlToolStripComboBoxData comboData = (ControlToolStripComboBoxData)data;
                    ToolStripComboBox combo = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, ToolTipText = comboData.ToolTip };
                    combo.Items.AddRange(comboData.Items.ToArray());
                    combo.SelectedIndex = comboData.Selected < combo.Items.Count ? comboData.Selected : -1;
                    combo.SelectedIndexChanged += (sender, e) =>
                    {
                        comboData.Selected = combo.SelectedIndex;
                        ItemClick(comboData);
                    };
                    data.Item = combo;
                    break;
                default:
                    data.Item = parent != null ? (ToolStripItem)new ControlToolStripMenuItem() : new ToolStripButton();
                    break;
            }
            ControlToolStripButtonData button = data as ControlToolStripButtonData;
            if (button != null)
            {
                data.Item.Text = button.Text;
                data.Item.Image = button.Image;
                data.Item.ToolTipText = button.ToolTip;
            }
            if (data.Item is ToolStripDropDownItem dropDown)
            {
                dropDown.DropDownItemClicked += (sender, e) => ItemClick(itemDataList.FirstOrDefault(d => d.Item == e.ClickedItem));
            }
            if (parent != null)
                parent.DropDownItems.Add(data.Item);
            else
                Items.Add(data.Item);
            itemDataList.Add(data);
            UpdateItems();
            return data.Item;
        }

        /// <summary>
        /// Applies each data's Enabled (its CanExecute when set), Visible and Checked to its item.
        /// Runs again whenever the application goes idle.
        /// </summary>
        public void UpdateItems()
        {
            foreach (ControlToolStripItemData data in itemDataList)
            {
                data.Item.Enabled = data.Enabled;
                data.Item.Available = data.Visible;
                if (data is ControlToolStripButtonToggleData toggle)
                {
                    if (data.Item is ToolStripButton toggleButton) toggleButton.Checked = toggle.Checked;
                    if (data.Item is ToolStripMenuItem toggleMenuItem) toggleMenuItem.Checked = toggle.Checked;
                }
            }
        }

        private static int ChildGroupId(ControlToolStripItemData data)
        {
            return (data as ControlToolStripButtonDropdownData)?.ChildGroupId ?? (data as ControlToolStripButtonSplitData)?.ChildGroupId ?? -1;
        }

        /// <summary>
        /// Buttons and toggles call their Clicked; drop-downs, split buttons and combo boxes call
        /// it from their own events.
        /// </summary>
        protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
        {
            base.OnItemClicked(e);
            ItemClick(itemDataList.FirstOrDefault(d => d.Item == e.ClickedItem && (d.Type == ToolStripItemType.Button || d.Type == ToolStripItemType.ToggleButton)));
        }

        private void ItemClick(ControlToolStripItemData data)
        {
            if (data == null)
            {
                return;
            }
            if (data is ControlToolStripButtonToggleData toggle)
            {
                // Of the toggles sharing its ToggleId the clicked one is checked and the others
                // unchecked; a toggle alone in its group changes its Checked.
                List<ControlToolStripButtonToggleData> others = itemDataList.OfType<ControlToolStripButtonToggleData>()
                    .Where(other => other != toggle && other.ToggleId == toggle.ToggleId).ToList();
                toggle.Checked = others.Count > 0 || !toggle.Checked;
                others.ForEach(other => other.Checked = false);
                UpdateItems();
            }
            data.Clicked?.Invoke(data);
        }

        private void ControlToolStrip_MouseHover(object sender, EventArgs e)
        {
            if (this.tooltip != null && this.tooltipText.Length > 0)
            {
                this.tooltip.SetToolTip(this, this.tooltipText);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IdleHandler.Idle -= new IdleHandler.IdleEventHandler(UpdateItems);
            }
            if (disposing && this.tooltip != null)
            {
                this.tooltip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
