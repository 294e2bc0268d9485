/*
 * Shows live statistics of an assigned UserControlElement in a small panel, which can be hosted in
 * its own always-on-top window. Show creates that window on first use and reuses it, because a
 * user close is cancelled and turned into Hide. OnIdle refreshes the text boxes at most once every
 * 500 ms. The figures are the total item count, the visible item count, the number of pooled free
 * controls, and static counters read from UserControlElementItem. Until an element is assigned
 * through the setter, each due refresh only moves the timer forward.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace utilUIDotNet.UserControls
{
    /// <summary>
    /// Rt zur Anzeige von Debuginformation in einer UserControlElement
    /// </summary>
    public class UserControlElementDebug : utilUIDotNet.UserControls.UserControlBase
    {
        /// <summary>
        /// Stays null until the setter is called; OnIdle skips all statistics while it is null.
        /// </summary>
        private UserControlElement userControlElement = null;
        /// <summary>
        /// Earliest time at which OnIdle may refresh again; each refresh moves it 500 ms ahead.
        /// </summary>
        private DateTime updateTime;
        /// <summary>
        /// Null until the first Show call, then kept for the lifetime of this control, because user
        /// closes only hide it.
        /// </summary>
        private Form debugForm;
        
        /// <summary>
        /// Weist eine UserControlElement zu
        /// </summary>
        public UserControlElement UserControlElement
        {
            // Write-only; assigning does not refresh at once, and the new element is read on the
            // next due idle pass.
            set
            {
                this.userControlElement = value;
            }
        }

        /// <summary>
        /// Zeigt das UserControlElementDebug-Control in einer Form an
        /// </summary>
        public void Show()
        {
            // The window is created once and reused on later calls: closing it only hides it.
            if (this.debugForm == null)
            {
                this.debugForm = new Form();
                this.debugForm.FormClosing += new FormClosingEventHandler(this.DebugForm_FormClosing);
            }
            // Docking fills the window, so the statistics panel follows later resizing of the
            // debug form.
            this.Dock = DockStyle.Fill;
            this.debugForm.Controls.Add(this);
            this.debugForm.TopMost = true;
            // The window's client area is taken from this control's Size at this point, so the
            // form opens large enough to show every field.
            this.debugForm.ClientSize = this.Size;
            this.debugForm.Show();
        }

        /// <summary>
        /// Only UserClosing is intercepted; other close reasons such as application exit let the
        /// form close normally.
        /// </summary>
        private void DebugForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its handle alive, so debugForm stays usable for
                // the next Show call.
                e.Cancel = true;
                this.debugForm.Hide();
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public UserControlElementDebug()
        {
            this.debugForm = null;
            this.InitializeComponent();
            // Starting at construction time makes the first idle pass after construction perform a
            // refresh.
            this.updateTime = DateTime.Now;
        }

        /// <summary>
        /// Aktions-Routine for Leerlaufmeldungen
        /// </summary>
        protected override void OnIdle()
        {
            base.OnIdle();

            // Throttle: a refresh at time t sets the next allowed refresh to t+500 ms, and idle
            // calls before that do nothing.
            if (this.updateTime < DateTime.Now)
            {
                if (this.userControlElement != null)
                {
                    this.textBoxAllItemCount.Text = this.userControlElement.AllItemList.Count.ToString();
                    // Visible items are counted by walking every entry of AllItemList on each
                    // refresh, so the cost grows linearly with the item count.
                    int visibleControls = 0;
                    foreach (UserControlElementItemData data in this.userControlElement.AllItemList)
                    {
                        if (data.Visible)
                        {
                            visibleControls++;
                        }
                    }
                    this.textBoxVisibleControls.Text = visibleControls.ToString();
                    this.textBoxFreeControls.Text = this.userControlElement.FreeControlList.Count.ToString();
                    // These counters are static on UserControlElementItem, so they sum over all
                    // items in the process, not only this element.
                    this.textBoxCreatedCount.Text = UserControlElementItem.CreatedCount.ToString();
                    this.textBoxTextItemUpdateCount.Text = UserControlElementItem.TextItemUpdateCount.ToString();
                    this.textBoxImageItemUpdateCount.Text = UserControlElementItem.ImageItemUpdateCount.ToString();
                    this.textBoxVSpliterItemUpdateCount.Text = UserControlElementItem.VSpliterItemUpdateCount.ToString();
                    this.textBoxBackgroundItemUpdateCount.Text = UserControlElementItem.BackgroundItemUpdateCount.ToString();
                }
                // The timer is advanced even when no element is assigned, so an unassigned panel
                // is still polled only every 500 ms.
                this.updateTime = DateTime.Now.AddMilliseconds(500);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">disposen</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode f?r die Designerunterst?tzung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor ge?ndert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxAllItemCount = new System.Windows.Forms.TextBox();
            this.textBoxVisibleControls = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxFreeControls = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxCreatedCount = new System.Windows.Forms.TextBox();
            this.textBoxTextItemUpdateCount = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxImageItemUpdateCount = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxVSpliterItemUpdateCount = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.listViewItem = new System.Windows.Forms.ListView();
            this.textBoxLargeChange = new System.Windows.Forms.TextBox();
            this.textBoxBackgroundItemUpdateCount = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Anzahl der Elemente";
            // 
            // textBoxAllItemCount
            // 
            this.textBoxAllItemCount.Location = new System.Drawing.Point(119, 7);
            this.textBoxAllItemCount.Name = "textBoxAllItemCount";
            this.textBoxAllItemCount.Size = new System.Drawing.Size(100, 20);
            this.textBoxAllItemCount.TabIndex = 1;
            // 
            // textBoxVisibleControls
            // 
            this.textBoxVisibleControls.Location = new System.Drawing.Point(119, 27);
            this.textBoxVisibleControls.Name = "textBoxVisibleControls";
            this.textBoxVisibleControls.Size = new System.Drawing.Size(100, 20);
            this.textBoxVisibleControls.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Sichtbare Controls";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 51);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Freie Controls";
            // 
            // textBoxFreeControls
            // 
            this.textBoxFreeControls.Location = new System.Drawing.Point(119, 47);
            this.textBoxFreeControls.Name = "textBoxFreeControls";
            this.textBoxFreeControls.Size = new System.Drawing.Size(100, 20);
            this.textBoxFreeControls.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 71);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(90, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Erzeugte Controls";
            // 
            // textBoxCreatedCount
            // 
            this.textBoxCreatedCount.Location = new System.Drawing.Point(119, 67);
            this.textBoxCreatedCount.Name = "textBoxCreatedCount";
            this.textBoxCreatedCount.Size = new System.Drawing.Size(100, 20);
            this.textBoxCreatedCount.TabIndex = 7;
            // 
            // textBoxTextItemUpdateCount
            // 
            this.textBoxTextItemUpdateCount.Location = new System.Drawing.Point(119, 96);
            this.textBoxTextItemUpdateCount.Name = "textBoxTextItemUpdateCount";
            this.textBoxTextItemUpdateCount.Size = new System.Drawing.Size(100, 20);
            this.textBoxTextItemUpdateCount.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 100);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(61, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Textupdate";
            // 
            // textBoxImageItemUpdateCount
            // 
            this.textBoxImageItemUpdateCount.Location = new System.Drawing.Point(119, 116);
            this.textBoxImageItemUpdateCount.Name = "textBoxImageItemUpdateCount";
            this.textBoxImageItemUpdateCount.Size = new System.Drawing.Size(100, 20);
            this.textBoxImageItemUpdateCount.TabIndex = 11;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 120);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(57, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Bildupdate";
            // 
            // textBoxVSpliterItemUpdateCount
            // 
            this.textBoxVSpliterItemUpdateCount.Location = new System.Drawing.Point(119, 136);
            this.textBoxVSpliterItemUpdateCount.Name = "textBoxVSpliterItemUpdateCount";
            this.textBoxVSpliterItemUpdateCount.Size = new System.Drawing.Size(100, 20);
            this.textBoxVSpliterItemUpdateCount.TabIndex = 13;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 140);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(69, 13);
            this.label7.TabIndex = 12;
            this.label7.Text = "Spliterupdate";
            // 
            // listViewItem
            // 
            this.listViewItem.Location = new System.Drawing.Point(3, 231);
            this.listViewItem.Name = "listViewItem";
            this.listViewItem.Size = new System.Drawing.Size(230, 194);
            this.listViewItem.TabIndex = 14;
            this.listViewItem.UseCompatibleStateImageBehavior = false;
            // 
            // textBoxLargeChange
            // 
            this.textBoxLargeChange.Location = new System.Drawing.Point(119, 184);
            this.textBoxLargeChange.Name = "textBoxLargeChange";
            this.textBoxLargeChange.Size = new System.Drawing.Size(100, 20);
            this.textBoxLargeChange.TabIndex = 18;
            // 
            // textBoxBackgroundItemUpdateCount
            // 
            this.textBoxBackgroundItemUpdateCount.Location = new System.Drawing.Point(119, 156);
            this.textBoxBackgroundItemUpdateCount.Name = "textBoxBackgroundItemUpdateCount";
            this.textBoxBackgroundItemUpdateCount.Size = new System.Drawing.Size(100, 20);
            this.textBoxBackgroundItemUpdateCount.TabIndex = 17;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(12, 188);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(71, 13);
            this.label8.TabIndex = 20;
            this.label8.Text = "LargeChange";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 160);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(100, 13);
            this.label9.TabIndex = 19;
            this.label9.Text = "BackgroundUpdate";
            // 
            // UserControlElementDebug
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBoxLargeChange);
            this.Controls.Add(this.textBoxBackgroundItemUpdateCount);
            this.Controls.Add(this.listViewItem);
            this.Controls.Add(this.textBoxVSpliterItemUpdateCount);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textBoxImageItemUpdateCount);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textBoxTextItemUpdateCount);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxCreatedCount);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxFreeControls);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxVisibleControls);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxAllItemCount);
            this.Controls.Add(this.label1);
            this.Name = "UserControlElementDebug";
            this.Size = new System.Drawing.Size(236, 438);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxAllItemCount;
        private System.Windows.Forms.TextBox textBoxVisibleControls;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxFreeControls;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxCreatedCount;
        private System.Windows.Forms.TextBox textBoxTextItemUpdateCount;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxImageItemUpdateCount;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBoxVSpliterItemUpdateCount;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ListView listViewItem;
        private System.Windows.Forms.TextBox textBoxLargeChange;
        private System.Windows.Forms.TextBox textBoxBackgroundItemUpdateCount;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        #endregion

    }
}
