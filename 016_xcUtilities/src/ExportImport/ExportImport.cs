/*
 * An empty, resizable window of 400 by 300 titled Export/Import, with no controls or behaviour of
 * its own.
 */
using System;
using System.Windows.Forms;

namespace xcUtilities.ExportImport
{
    /// <summary>
    /// The window that Start > Export/Import opens.
    /// </summary>
    public class ExportImport : System.Windows.Forms.Form
    {
        public ExportImport()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExportImport
            // 
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.Name = "ExportImport";
            this.Text = "Export/Import";
            this.ResumeLayout(false);
        }
    }
}
