/*
 * Hosts the wizard pages in one panel and steps through the ContentControls list by index. OnLoad
 * shows the first page; each Next asks the current page's Close whether it may be left, then moves
 * on, and moving past the end closes the form. Pages get a back reference through Form before
 * their Open runs, which lets them add pages to the list while the wizard runs; Count is read on
 * every step, so such pages are reached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CodePlex.SharePointInstaller
{
    /// <summary>
    /// The installer wizard: shows its pages in order under their title and subtitle, with Next
    /// and Cancel. Pages may add further pages while it runs; Next on the last page closes it.
    /// </summary>
    public class InstallerForm : Form
    {
        private readonly List<InstallerControl> contentControls = new List<InstallerControl>();
        private readonly Label titleLabel = new Label { Location = new Point(12, 8), AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 10F, FontStyle.Bold) };
        private readonly Label subTitleLabel = new Label { Location = new Point(12, 30), AutoSize = true };
        private readonly Label versionLabel = new Label { Location = new Point(12, 470), AutoSize = true };
        private readonly Panel contentPanel = new Panel { Location = new Point(12, 56), Size = new Size(496, 400) };
        private readonly Button nextButton = new Button { Text = "Next >", Location = new Point(352, 466) };
        private readonly Button cancelButton = new Button { Text = "Cancel", Location = new Point(433, 466) };
        /// <summary>
        /// Index of the shown page: -1 before OnLoad, and equal to the page count once the wizard
        /// has gone past the end.
        /// </summary>
        private int current = -1;

        public string password;
        public string argOperation;
        public string installHelp;
        public bool bRedeploy;

        public InstallerForm()
        {
            ClientSize = new Size(520, 500);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { titleLabel, subTitleLabel, contentPanel, versionLabel, nextButton, cancelButton });
            nextButton.Click += (s, e) => NextPage();
            // Cancel closes the form directly, without asking the page's Close.
            cancelButton.Click += (s, e) => Close();
        }

        public List<InstallerControl> ContentControls
        {
            get { return contentControls; }
        }

        public void SetVersion(string version)
        {
            versionLabel.Text = version;
        }

        /// <summary>The page shown, or null before the first.</summary>
        public InstallerControl CurrentControl
        {
            // Out-of-range indexes give null, so before the first page NextPage skips the Close
            // check.
            get { return current >= 0 && current < contentControls.Count ? contentControls[current] : null; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            NextPage();
        }

        /// <summary>Leaves the current page (if it agrees) for the next one; closes after the last.</summary>
        public void NextPage()
        {
            InstallerControl page = CurrentControl;
            if (page != null && !page.Close())
            {
                return;
            }
            current++;
            // Example: with three pages, Next on the page at index 2 makes current 3, which closes
            // the form; with no pages, the first call from OnLoad closes it.
            if (current >= contentControls.Count)
            {
                Close();
                return;
            }
            page = contentControls[current];
            page.Form = this;
            titleLabel.Text = page.Title;
            subTitleLabel.Text = page.SubTitle;
            contentPanel.Controls.Clear();
            page.Dock = DockStyle.Fill;
            contentPanel.Controls.Add(page);
            nextButton.Text = current == contentControls.Count - 1 ? "Finish" : "Next >";
            page.Open();
        }
    }
}
