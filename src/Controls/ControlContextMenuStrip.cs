/*
 * A context menu strip that uses the shared menu font and the shared tool strip renderer, and
 * passes itself to TrtMsg.Translate the first time its visibility changes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CutilDotNet.Translation;
using utilUI;

namespace utilUIDotNet.Controls
{
	/// <summary>
	/// Summary description for ControlContextMenuStrip.
	/// </summary>
	public class ControlContextMenuStrip : System.Windows.Forms.ContextMenuStrip
	{
		#region Member Definition

		/// <summary>
		/// Set after the first OnVisibleChanged, so later visibility changes, including every later
		/// show, do not call TrtMsg.Translate again.
		/// </summary>
		private bool isTranslated;
		private System.ComponentModel.IContainer components;
		#endregion Member Definition

		#region Constructors and Destructors

		public ControlContextMenuStrip()
		{
			Font = utilUI.Fonts.MenuFont;
			Init();
			InitializeComponent();
		}

		public ControlContextMenuStrip(System.ComponentModel.IContainer container)
		{
			Font = utilUI.Fonts.MenuFont;
			Init();

			// Registers the strip with the container, so it is disposed when the container is
			// disposed.
			container.Add(this);

			InitializeComponent();
		}
		#endregion Constructors and Destructors

		#region Initialize

		private void Init()
		{
			this.isTranslated = false;
			Renderer = Basic.ControlToolStrip.SharedRenderer;
		}
		#endregion Initialize

		#region Overrides

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (!this.isTranslated)
			{
				// Runs before base.OnVisibleChanged, so VisibleChanged handlers run only after
				// translation.
				TrtMsg.Translate(this);
				this.isTranslated = true;
			}
			base.OnVisibleChanged(e);
		}
		#endregion Overrides

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion Windows Form Designer generated code
	}
}
