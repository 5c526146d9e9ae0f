/*
 * Lets a user create or update a remote configuration site from a small form. Clicking Run reads
 * the site URL and a forms-authentication flag from the XML file named by the WebConfigPath app
 * setting. It checks that the URL, user name and password are non-empty, then passes them to
 * SPAccessClientC.CreateOrUpdateCPConfigSite. The returned text is shown in label5 and counts as a
 * failure when it starts with "error" in any letter case. A successful run sets isConfigured,
 * which the closing override reads to decide whether to warn the user and offer to keep the form
 * open.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Belvovan.SPAccessCore.ClientOM;
using System.Configuration;
using System.Xml;
using Belvovan.CPCommon;
using System.Diagnostics;
using System.IO;

namespace xcClient
{
    public partial class ControlPointOnlineConfiguration : Form
    {
        /// <summary>
        /// Set only after a run whose result text does not begin with "error"; once it is true,
        /// closing no longer prompts.
        /// </summary>
        private bool isConfigured = false;

        public ControlPointOnlineConfiguration()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            bool isForms = false;
            // The URL is read from the file on every click, so edits to that file take effect
            // without reopening the form. An empty result also covers a failed read, which
            // GetCPWebsiteUrl logs and swallows.
            string CPPSurl = GetCPWebsiteUrl(out isForms);
            // Reset to black so that a red message from an earlier failed attempt does not colour
            // the next message.
            label5.ForeColor = System.Drawing.Color.Black;

            // The checks run in the order URL, user name, password. The first failure shows its
            // message in red and returns, leaving the button enabled.
            if (string.IsNullOrEmpty(CPPSurl))
            {
                label5.Text = "ControlPoint website url cannot be blank.";
                label5.ForeColor = System.Drawing.Color.Red;
                return;
            }

            if (string.IsNullOrEmpty(EmailTextBox.Text))
            {
                label5.Text = "Please enter the user name.";
                label5.ForeColor = System.Drawing.Color.Red;
                return;
            }

            if (string.IsNullOrEmpty(PasswordTextbox.Text))
            {
                label5.Text = "Please enter the password";
                label5.ForeColor = System.Drawing.Color.Red;
                return;
            }

            // The button stays disabled after a success, so the site is created or updated at most
            // once per form instance. It is enabled again only on an error result.
            button1.Enabled = false;
            label5.Text = "Processing...";
            // The call blocks the UI thread until it returns. Its return value replaces the text
            // above and serves as both the message and the status.
            label5.Text = SPAccessClientC.CreateOrUpdateCPConfigSite(CPPSurl, EmailTextBox.Text, PasswordTextbox.Text, isForms);
           
            // Failure is judged only by the text: after ToLower it must start with "error", so
            // "Error: ..." and "ERROR" both fail. Any other text, including an empty one, counts
            // as success.
            if (label5.Text.ToLower().StartsWith("error"))
            {
                label5.ForeColor = System.Drawing.Color.Red;
                button1.Enabled = true;
                return;
            }

            label5.ForeColor = System.Drawing.Color.Black;
            this.isConfigured = true;
        }

        /// <summary>
        /// While nothing has been configured, asks whether to do it now. Yes cancels the close so
        /// the user can press Run; No shows a reminder and lets the form close. The base call comes
        /// last so FormClosing subscribers see the possibly cancelled arguments.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (isConfigured == false)
            {
                DialogResult dlgRes = MessageBox.Show("You have not run the ControlPoint Online Configuration. If the ControlPoint site has not been configured, ControlPoint may not function correctly. Do you want to do it now? ", "ControlPoint Online Configuration", MessageBoxButtons.YesNo);
                if (dlgRes == DialogResult.Yes)
                {
                    e.Cancel = true;
                }
                else
                {
                    MessageBox.Show("Before you launch the ControlPoint application, please return to Manage ControlPoint Licenses, click the Record License Info button and complete the configuration process to avoid any potential issues.", "ControlPoint Online Configuration", MessageBoxButtons.OK);
                }
            }
            base.OnFormClosing(e);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Going through Close means the unconfigured warning in OnFormClosing applies to this
            // button just as to the window's close box.
            Close();
        }

        private void OnlineForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads two appSettings entries from a separate config file whose path comes from this
        /// program's own WebConfigPath setting. isForms is true when AUTHHOSTED equals "FORMS"
        /// ignoring case. Any failure (a missing WebConfigPath, an unreadable file, or an absent
        /// node whose dereference throws) is logged and returns whatever URL was read so far. That
        /// URL is empty unless only the AUTHHOSTED lookup failed.
        /// </summary>
        private string GetCPWebsiteUrl(out bool isForms)
        {
            string sourcefileName = string.Empty;
            string CPWebsiteURL = string.Empty;
            isForms = false;

            try
            {
                sourcefileName = ConfigurationManager.AppSettings["WebConfigPath"].ToString();

                XmlDocument sourcedoc = null;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // Whitespace and comments are dropped when reading; this document is only queried
                // and never saved.
                readerSettings.IgnoreWhitespace = true;
                readerSettings.IgnoreComments = true;

                XmlReader reader = XmlReader.Create(sourcefileName, readerSettings);
                sourcedoc = new XmlDocument();
                sourcedoc.Load(reader);
                reader.Close();

                // The XPath picks the add element whose key attribute is HOSTEDCONFIGURL; if there
                // are duplicates, SelectSingleNode takes the first in document order.
                CPWebsiteURL = sourcedoc.SelectSingleNode("/configuration/appSettings/add[@key='HOSTEDCONFIGURL']").Attributes["value"].Value;
                isForms = sourcedoc.SelectSingleNode("/configuration/appSettings/add[@key='AUTHHOSTED']").Attributes["value"].Value.ToUpper() == "FORMS";

                LoggingUtil.WriteTrace(TraceLevel.Info, "CP Site Url from web.config is: " + CPWebsiteURL + " Forms: " + isForms, LoggingUtil.GeneralTraceSwitch);

                return CPWebsiteURL;
            }
            catch (Exception ex)
            {
               LoggingUtil.WriteTrace(TraceLevel.Error, "Error occurred when fetching CPWebsiteUrl from the path: " + sourcefileName + " error: " + ex.Message + " Trace: " + ex.StackTrace, LoggingUtil.GeneralTraceSwitch);

                return CPWebsiteURL;
            }
        }
    }
}
