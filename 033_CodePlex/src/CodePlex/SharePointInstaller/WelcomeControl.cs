/*
 * Shows the installer's welcome page as a single label whose sentence depends on the operation
 * requested. The sentence contains a {SolutionTitle} placeholder, which the constructor passes
 * through InstallConfiguration.FormatString.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
	public class WelcomeControl : InstallerControl
	{
		private System.Windows.Forms.Label messageLabel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Match on op ignores case through ToLower; values other than install, repair and
		/// uninstall leave the label with its default text.
		/// </summary>
		public WelcomeControl(string op)
		{
			InitializeComponent(op);

            // This has to run after InitializeComponent, because that is where messageLabel is
            // created and given its template text.
            messageLabel.Text = InstallConfiguration.FormatString(messageLabel.Text);
		}

		/// <summary>
		/// Replaces the message as given; no placeholder formatting is applied here.
		/// </summary>
		public void SetLabel(string text)
		{
		    messageLabel.Text = text;		    
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit dispose, not when called from a
			// finalizer.
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent(string op)
		{
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new System.Drawing.Point(8, 20);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(402, 13);
            this.messageLabel.TabIndex = 0;
            if(op.ToLower() == "install")
                this.messageLabel.Text = "This setup wizard will install and deploy {SolutionTitle} to your SharePoint farm.";
            else if(op.ToLower() == "repair")
                this.messageLabel.Text = "This setup wizard will repair {SolutionTitle} on your SharePoint farm.";
            else if(op.ToLower() == "uninstall")
                this.messageLabel.Text = "This setup wizard will remove {SolutionTitle} from your SharePoint farm.";
            // 
            // WelcomeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.messageLabel);
            this.Name = "WelcomeControl";
            this.Size = new System.Drawing.Size(496, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
