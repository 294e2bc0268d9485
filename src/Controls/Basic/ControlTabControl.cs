/*
 * Extends the standard tab control so any control can be hosted as a page keyed by a name, found
 * again from the control or its window handle, and removed by index. AddPage wraps the control in
 * a new TabPage whose Name, Text and tooltip all come from the page name, and creates nothing when
 * a page with that key already exists. Lookups work back from the control's Parent, so they find a
 * page only while the control sits directly inside one. Each TabPage added to this control gets a
 * TextChanged hook that keeps its tooltip equal to its caption.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using utilUI;

namespace utilUIDotNet.Controls.Basic
{
    public class ControlTabControl : TabControl
    {
        /// <summary>
        /// Guards Initialize so the ControlAdded handler is attached only once per instance.
        /// </summary>
        private bool initialized;
        private System.ComponentModel.IContainer components;

        public ControlTabControl()
        {
            this.Font = Fonts.DefaultFont;
            InitializeComponent();
            this.Initialize();
        }

        /// <summary>
        /// Registers with the given container before initializing, so a null container fails at the
        /// Add call.
        /// </summary>
        public ControlTabControl(System.ComponentModel.IContainer container)
        {
            this.Font = Fonts.DefaultFont;

            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();
            this.Initialize();
        }

        private void Initialize()
        {
            if (!this.initialized)
            {
                this.initialized = true;
                this.ControlAdded += new ControlEventHandler(this.ControlTabControl_ControlAdded);
            }
        }

        /// <summary>
        /// Control.FromHandle yields null for a handle with no control behind it, and AddPage then
        /// returns -1.
        /// </summary>
        public int AddPage(IntPtr pageControlHandle, string pageName)
        {
            return AddPage(Control.FromHandle(pageControlHandle), pageName, DockStyle.None);
        }
        public int AddPage(Control pageControl, string pageName)
        {
            return AddPage(pageControl, pageName, DockStyle.None);
        }

        /// <summary>
        /// Returns the page index, or -1 for a null control. An empty name falls back to the
        /// control's Text. When a page with that key already exists, its index is returned and the
        /// new control is neither added nor docked.
        /// </summary>
        public int AddPage(Control pageControl, string pageName, DockStyle dockStyle)
        {
            if (pageControl == null)
            {
                return -1;
            }
            if (string.IsNullOrEmpty(pageName))
            {
                pageName = pageControl.Text;
            }
            // IndexOfKey matches against the page Name, so an existing page with the same key is
            // reused.
            int lPageIndex = this.TabPages.IndexOfKey(pageName);
            if (lPageIndex == -1)
            {
                System.Windows.Forms.TabPage lNewPage = new System.Windows.Forms.TabPage();

                // Read before the Add, so it equals the new page's position, e.g. three existing
                // pages give index 3.
                lPageIndex = this.TabCount;

                lNewPage.Name = pageName;
                lNewPage.Text = pageName;
                lNewPage.ToolTipText = pageName;
                lNewPage.Controls.Add(pageControl);
                // Tag keeps a reference to the hosted control on its page.
                lNewPage.Tag = pageControl;

                this.TabPages.Add(lNewPage);

                // DockStyle.None leaves the control's current Dock setting untouched rather than
                // resetting it.
                if (dockStyle != DockStyle.None)
                {
                    pageControl.Dock = dockStyle;
                }
            }
            return lPageIndex;
        }

        /// <summary>
        /// The handle and control overloads resolve an index first and do nothing when the control
        /// is not hosted here.
        /// </summary>
        public void RemovePage(IntPtr pageControlHandle)
        {
            int lPageIndex = GetPageIndex(pageControlHandle);
            if (lPageIndex >= 0)
            {
                RemovePage(lPageIndex);
            }
        }
        public void RemovePage(Control pageControl)
        {
            int lPageIndex = GetPageIndex(pageControl);
            if (lPageIndex >= 0)
            {
                RemovePage(lPageIndex);
            }
        }
        public void RemovePage(int index)
        {
            // Out-of-range indices, including -1, are ignored instead of throwing.
            if (index < 0 || index >= this.TabCount)
            {
                return;
            }
            this.TabPages.RemoveAt(index);
        }

        public int GetPageIndex(IntPtr pageControlHandle)
        {
            return GetPageIndex(Control.FromHandle(pageControlHandle));
        }
        /// <summary>
        /// Only a control whose direct parent is a TabPage of this control is found; one nested
        /// deeper inside a page, or one on another tab control's page, yields -1.
        /// </summary>
        public int GetPageIndex(Control pageControl)
        {
            int lTabIndex = -1;

            if (pageControl != null && pageControl.Parent != null)
            {
                System.Windows.Forms.TabPage lTabPage = pageControl.Parent as System.Windows.Forms.TabPage;
                if (lTabPage != null)
                {
                    lTabIndex = this.TabPages.IndexOf(lTabPage);
                }
            }
            return lTabIndex;
        }

        /** public propertys **/
        public int TabPageVisible
        {
            get
            {
                return this.SelectedIndex;
            }
            set
            {
                // Values from -1 through TabCount-1 are passed on; anything else, or the index
                // already selected, is ignored.
                if (value >= -1 && value < this.TabCount && this.SelectedIndex != value)
                {
                    this.SelectedIndex = value;
                }
            }
        }

        /// <summary>
        /// Runs for every child added, including pages created by AddPage, so each TabPage gets the
        /// tooltip hook.
        /// </summary>
        private void ControlTabControl_ControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control is System.Windows.Forms.TabPage)
            {
                ((System.Windows.Forms.TabPage)e.Control).TextChanged += new EventHandler(this.TabPage_TextChanged);
            }
        }

        /// <summary>
        /// Copies the caption into the tooltip, so a renamed page keeps a matching tooltip.
        /// </summary>
        private void TabPage_TextChanged(object sender, EventArgs e)
        {
            if (sender is System.Windows.Forms.TabPage)
            {
                System.Windows.Forms.TabPage lTabPage = (System.Windows.Forms.TabPage)sender;
                lTabPage.ToolTipText = lTabPage.Text;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
