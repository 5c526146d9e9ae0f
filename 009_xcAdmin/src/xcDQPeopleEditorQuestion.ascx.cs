/*
 * Presents a question answered with a people picker, reading and writing the chosen accounts as a
 * string through the picker's own methods. Page_Load wires the picker's status event and its text
 * box change event. Either path raises the shared change event with the current accounts.
 */
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPObjects;
using System;

namespace xcAdmin
{
    public partial class xcDQPeopleEditorQuestion : xcDQBase, IxcDQControls
    {
        #region IxcDQControls Members

        private IxcPeopleEditor pplEditor;

        public xcDQDataTypes DataType
        {
            get
            {
                return xcDQDataTypes.String;
            }
        }

        public object AnswerValue
        {
            get
            {
                // Each read queries the picker again, so AnswerText, which reads this twice, also
                // asks the picker twice.
                return GetUsers();
            }
            set
            {
                // Null leaves the picker as it is; any other value's string form is handed to the
                // picker as comma-separated accounts.
                if (value != null)
                {
                    SetUsers(value.ToString());
                }
            }
        }

        public string AnswerText
        {
            get
            {
                if (string.IsNullOrEmpty(AnswerValue.ToString()))
                    return "";
                else
                    return AnswerValue.ToString();
            }
            set
            {
            }
        }

        public string QuestionText
        {
            get
            {
                return dqQuestion.Text;
            }
            set
            {
                dqQuestion.Text = value;
            }
        }

        public string Id
        {
            get
            {
                return ID;
            }
            set
            {
                ID = value;
            }
        }
        public string ListItems
        {
            set
            {
            }
        }
        public bool Required
        {
            get
            {
                if (lblRequired.Text == "*")
                    return true;
                else
                    return false;
            }
            set
            {
                if (value == true)
                    lblRequired.Text = "*";
                else
                    lblRequired.Text = "";
            }
        }
        public bool Enabled
        {
            get
            {
                // Reading asks the inner picker, while writing goes through SetAllEnabled on the
                // outer control.
                return dqAnswer.pplEditor.Enabled();
            }
            set
            {
                dqAnswer.SetAllEnabled(value);
            }
        }
        #endregion

        protected string GetUsers()
        {

            return dqAnswer.pplEditor.GetUsers(false);

        }

        protected void SetUsers(string users)
        {

            dqAnswer.pplEditor.SetCommaSeparatedAccounts(users);

        }

        /// <summary>
        /// Handlers attached in code are not kept across postbacks, so they are attached again on
        /// every load, before postback events run.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            dqAnswer.pplEditor.SetStatus += new SetStatusDelegate(pplEditor_SetStatus);
            dqAnswer.txtPeople.TextChanged += new EventHandler(txtPeople_TextChanged);
        }

        private void pplEditor_SetStatus(object sender, StatusArgs args)
        {
            // Only a status equal to the UsersOK resource raises the change event, but the panel
            // is refreshed for any status, so other statuses still re-render.
            if (args.Status == xcAdminResources.UsersOK)
            {
                if (AnswerValue != null)
                {
                    OnDynamicQuestionOnChange(Id,AnswerValue,AnswerText);
                }
            }
            updUC.Update();
        }

        private void txtPeople_TextChanged(object sender, EventArgs e)
        {
            // Typing in the people box raises the change event only when a value is read back, and
            // the panel is refreshed only in that case.
            if (AnswerValue != null)
            {
                OnDynamicQuestionOnChange(Id, AnswerValue, AnswerText);
                updUC.Update();
            }
        }
    }
}
