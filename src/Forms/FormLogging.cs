/*
 * A log window that collects error text into a StringBuilder and moves it into the rich text box
 * on the next idle pass, scrolling to the end. Because HideOnClose is set, closing hides the form.
 * The close button also passes DebugUtil a time computed from the chosen hide interval. The check
 * box sets AppLogging.StopOnError, and the other buttons clear the text or copy it to the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using utilUIDotNet.Util;
using System.Text;
using CutilDotNet.Util;

namespace utilUIDotNet.Forms
{

    /// <summary>
    /// Summary description for FormLogging.
    /// </summary>
    public class FormLogging : FormBase
    {
        #region "Member"
        private System.Windows.Forms.RichTextBox richTextBoxError;
        private System.ComponentModel.IContainer components;
        private utilUIDotNet.Controls.ControlPanel controlPanelControls;
        private CheckBox checkBoxStopOnError;
        private Button buttonClose;
        private ComboBox comboBoxHideIntervall;
        private Label label1;
        private Button buttonDelete;
        private Button buttonCopyError;
        /// <summary>
        /// Holds text added since the last idle pass; OnIdle moves it into the text box and clears
        /// it.
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        #endregion
        #region "Konstruktor"
        public FormLogging()
        {
            // This call is required by the Windows Forms Designer.
            InitializeComponent();
            this.HideOnClose = true;
            this.comboBoxHideIntervall.SelectedIndex = 0;
            this.checkBoxStopOnError.Visible = true;
        }
        #endregion
        #region "Eventhandler"
        /// <summary>
        /// Each entry gets a trailing "\n"; nothing touches the text box here, so the text appears
        /// only after the next OnIdle.
        /// </summary>
        public void AddErrorText( List<string> errorText )
        {
            for (int i = 0; i < errorText.Count; i++)
            {
                this.sb.Append(errorText[i] + "\n");
            }
        }
        public void AddErrorText(string errorText)
        {
            this.sb.Append(errorText + "\n");
        }
        protected override void OnIdle()
        {
            // An empty buffer leaves the text box and its scroll position alone.
            if ( this.sb.Length > 0 )
            {
                this.richTextBoxError.AppendText(this.sb.ToString());
                // The caret goes to the last character so that ScrollToCaret shows the newest
                // text.
                this.richTextBoxError.SelectionStart = this.richTextBoxError.TextLength - 1;
                this.richTextBoxError.ScrollToCaret();
                this.sb.Clear();
            }
        }
        #endregion

        private void buttonCloseApplication_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonCopyError_Click(object sender, EventArgs e)
        {
            IDataObject ClipboardData;
            ClipboardData = new DataObject();
            // The "\n" line ends are turned into "\r\n" for the clipboard text; passing true to
            // SetDataObject keeps the data available after the application exits.
            ClipboardData.SetData(DataFormats.Text, true, this.richTextBoxError.Text.Replace("\n", "\r\n"));
            Clipboard.SetDataObject(ClipboardData, true);
            MessageControl.ShowInformation("Der Fehlerbericht wurde in die Zwischenablage kopiert", "");
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            this.richTextBoxError.Text = "";
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // The index follows the item order set in InitializeComponent: 0 is now, 1 adds one
            // hour, 2 adds six and 3 adds 24. At 10:00 with index 2 the time passed is 16:00.
            if (this.comboBoxHideIntervall.SelectedIndex == 0)
            {
                DebugUtil.SetShowLoggingTime(DateTime.Now);
            }
            else if (this.comboBoxHideIntervall.SelectedIndex == 1)
            {
                DebugUtil.SetShowLoggingTime(DateTime.Now.AddHours(1));
            }
            else if (this.comboBoxHideIntervall.SelectedIndex == 2)
            {
                DebugUtil.SetShowLoggingTime(DateTime.Now.AddHours(6));
            }
            else if (this.comboBoxHideIntervall.SelectedIndex == 3)
            {
                DebugUtil.SetShowLoggingTime(DateTime.Now.AddHours(24));
            }
            // Close goes through FormBase's closing handler, which hides this form because
            // HideOnClose is true.
            this.Close();
        }

        private void checkBoxStopOnError_CheckedChanged(object sender, EventArgs e)
        {
            AppLogging.StopOnError = this.checkBoxStopOnError.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
            #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.richTextBoxError = new System.Windows.Forms.RichTextBox();
            this.controlPanelControls = new utilUIDotNet.Controls.ControlPanel();
            this.checkBoxStopOnError = new System.Windows.Forms.CheckBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.comboBoxHideIntervall = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonCopyError = new System.Windows.Forms.Button();
            this.controlPanelControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // richTextBoxError
            // 
            this.richTextBoxError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxError.Location = new System.Drawing.Point(0, 0);
            this.richTextBoxError.Name = "richTextBoxError";
            this.richTextBoxError.Size = new System.Drawing.Size(1078, 279);
            this.richTextBoxError.TabIndex = 0;
            this.richTextBoxError.Text = "";
            // 
            // controlPanelControls
            // 
            this.controlPanelControls.BorderColor = System.Drawing.Color.Empty;
            this.controlPanelControls.BorderStyle = utilUIDotNet.Controls.BorderStyle.None;
            this.controlPanelControls.Controls.Add(this.checkBoxStopOnError);
            this.controlPanelControls.Controls.Add(this.buttonClose);
            this.controlPanelControls.Controls.Add(this.comboBoxHideIntervall);
            this.controlPanelControls.Controls.Add(this.label1);
            this.controlPanelControls.Controls.Add(this.buttonDelete);
            this.controlPanelControls.Controls.Add(this.buttonCopyError);
            this.controlPanelControls.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.controlPanelControls.Location = new System.Drawing.Point(0, 279);
            this.controlPanelControls.Name = "controlPanelControls";
            this.controlPanelControls.Size = new System.Drawing.Size(1078, 40);
            this.controlPanelControls.TabIndex = 8;
            // 
            // checkBoxStopOnError
            // 
            this.checkBoxStopOnError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxStopOnError.AutoSize = true;
            this.checkBoxStopOnError.Location = new System.Drawing.Point(442, 11);
            this.checkBoxStopOnError.Name = "checkBoxStopOnError";
            this.checkBoxStopOnError.Size = new System.Drawing.Size(221, 19);
            this.checkBoxStopOnError.TabIndex = 13;
            this.checkBoxStopOnError.Text = "Im Fehlerfall das Programm anhalten";
            this.checkBoxStopOnError.UseVisualStyleBackColor = true;
            this.checkBoxStopOnError.CheckedChanged += new System.EventHandler(this.checkBoxStopOnError_CheckedChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(954, 7);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(119, 27);
            this.buttonClose.TabIndex = 12;
            this.buttonClose.Text = "Ausblenden";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // comboBoxHideIntervall
            // 
            this.comboBoxHideIntervall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxHideIntervall.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHideIntervall.FormattingEnabled = true;
            this.comboBoxHideIntervall.Items.AddRange(new object[] {
            "bis zum nächsten Fehler",
            "eine Stunde",
            "6 Stunden",
            "24 Stunden"});
            this.comboBoxHideIntervall.Location = new System.Drawing.Point(817, 9);
            this.comboBoxHideIntervall.Name = "comboBoxHideIntervall";
            this.comboBoxHideIntervall.Size = new System.Drawing.Size(129, 23);
            this.comboBoxHideIntervall.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(733, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 15);
            this.label1.TabIndex = 10;
            this.label1.Text = "Ausblenden:";
            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDelete.Location = new System.Drawing.Point(5, 7);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(119, 27);
            this.buttonDelete.TabIndex = 9;
            this.buttonDelete.Text = "Text Löschen";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonCopyError
            // 
            this.buttonCopyError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCopyError.Location = new System.Drawing.Point(131, 7);
            this.buttonCopyError.Name = "buttonCopyError";
            this.buttonCopyError.Size = new System.Drawing.Size(293, 27);
            this.buttonCopyError.TabIndex = 8;
            this.buttonCopyError.Text = "Fehlerbericht in die Zwischenablage kopieren";
            this.buttonCopyError.UseVisualStyleBackColor = true;
            this.buttonCopyError.Click += new System.EventHandler(this.buttonCopyError_Click);
            // 
            // FormLogging
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1078, 319);
            this.Controls.Add(this.richTextBoxError);
            this.Controls.Add(this.controlPanelControls);
            this.Name = "FormLogging";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Elite - Logging ";
            this.controlPanelControls.ResumeLayout(false);
            this.controlPanelControls.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
