using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using cpLicensing;
using Telerik.Web.UI;
using xcAdmin;

namespace xcAdmin
{
    /// <summary>
    /// Summary description for xcDQCheckBoxQuestion
    /// </summary>
    public class xcDQCheckBoxQuestion : xcDQBase, IxcDQControls
    {
        protected UpdatePanel updUC;
        protected Belvovan.Lib.xcCheckBox dqAnswer;
        protected Belvovan.Lib.xcLabel lblRequired;

        #region IxcDQControls Members

        /// <summary>
        /// Gets the data type of the control
        /// </summary>
        public xcDQDataTypes DataType
        {
            get { return xcDQDataTypes.Boolean; }
        }

        /// <summary>
        /// IxcDQControls.FillList
        /// </summary>
        public object FillList
        {
            set
            {
                //Need to implement for IxcDQControls interface
            }
        }

        /// <summary>
        /// Get/Set the value associated with the answer.
        /// </summary>
        public object AnswerValue
        {
            get
            {
                return dqAnswer.Checked;
            }
            set
            {
                // Null clears the box. A value that is not a bool, such as the string "True", is
                // ignored and the current state is kept.
                if (value == null)
                {
                    dqAnswer.Checked = false;
                }
                else if (value is bool)
                {
                    dqAnswer.Checked = (bool)value;
                }
            }
        }

        /// <summary>
        /// Get/Set the string associated with the answer.
        /// </summary>
        public string AnswerText
        {
            get
            {
                // The text is "Yes" or "No" only; unlike the yes/no question this control has no
                // unanswered state, since an unchecked box reads as No.
                if (dqAnswer.Checked)
                    return "Yes";
                else
                    return "No";
            }
            set
            {
                //Not used for this control
            }
        }

        /// <summary>
        /// Get/Set the question text that displays.
        /// </summary>
        public string QuestionText
        {
            // The question text is shown as the check box's own caption, so no separate question
            // label is used.
            get { return dqAnswer.Text; }
            set { dqAnswer.Text = value; }
        }

        /// <summary>
        /// Get/Set Control Id. This Id is used to retrieve the value from the control when saving the information.
        /// </summary>
        public string Id
        {
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// IxcDQControls.ListItems
        /// </summary>
        public string ListItems
        {
            set
            {
                //Need to implement for IxcDQControls interface
            }
        }

        /// <summary>
        /// Required
        /// </summary>
        public bool Required
        {
            get
            {
                // The marker label is the only record of the required state, so its text must stay
                // exactly "*" for this getter to read back true.
                return lblRequired.Text == "*";
            }
            set
            {
                if (value)
                {
                    // Setting the text to "*" both shows the marker and makes Required read true.
                    lblRequired.Text = "*";
                }
                else
                {
                    lblRequired.Text = "";
                }
            }
        }

        /// <summary>
        /// Tells whether the control is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return dqAnswer.Enabled;
            }

            set
            {
                dqAnswer.Enabled = value;
            }
        }
        #endregion

        protected void dqAnswer_CheckedChanged(object sender, EventArgs e)
        {
            // AnswerValue is always a bool here, so this test always passes and every check or
            // uncheck is reported.
            if (AnswerValue != null)
            {
                // Listeners receive the id, the value and its display text together; the panel is
                // then refreshed so the partial postback shows any changes.
                this.OnDynamicQuestionOnChange(this.Id, this.AnswerValue, this.AnswerText);
                updUC.Update();
            }
        }
    }


    /// <summary>
    /// Summary description for xcDQBooleanQuestion
    /// </summary>
    public class xcDQBooleanQuestion : xcDQBase, IxcDQControls
    {
        protected UpdatePanel updUC;
        protected Belvovan.Lib.xcLabel dqQuestion;
        protected Belvovan.Lib.xcRadioButton dqAnswerYes;
        protected Belvovan.Lib.xcRadioButton dqAnswerNo;
        protected Belvovan.Lib.xcLabel lblRequired;

        #region IxcDQControls Members

        /// <summary>
        /// Gets the data type of the control
        /// </summary>
        public xcDQDataTypes DataType
        {
            get { return xcDQDataTypes.Boolean; }
        }

        /// <summary>
        /// Get/Set the value associated with the answer.
        /// </summary>
        public object AnswerValue
        {
            get
            {
                // Null is never returned: one checked radio gives a bool, none gives DBNull.Value,
                // so "no answer" stays distinct from No and can be stored as a database null.
                if (dqAnswerYes.Checked || dqAnswerNo.Checked)
                    return dqAnswerYes.Checked ? true : false;
                else
                    return DBNull.Value;
            }
            set
            {
                // Both buttons are cleared first so a null or empty value leaves the question
                // unanswered rather than keeping the earlier choice.
                dqAnswerYes.Checked = false;
                dqAnswerNo.Checked = false;

                if (value != null && value.ToString() != "")
                {

                    bool newValue = false;

                    // The value is parsed from its string form, so a bool true or the text "True"
                    // selects Yes. Any text that does not parse, such as "1" or "yes", leaves
                    // newValue false and selects No, not blank.
                    bool.TryParse(value.ToString(), out newValue);

                    if (newValue)
                        dqAnswerYes.Checked = true;
                    else
                        dqAnswerNo.Checked = true;
                }
            }

        }

        /// <summary>
        /// Get/Set the string associated with the answer.
        /// </summary>
        public string AnswerText
        {
            get
            {
                // The display text comes from the checked button's own label, so it follows the
                // labels set in markup rather than fixed words.
                if (dqAnswerYes.Checked || dqAnswerNo.Checked)
                    return dqAnswerYes.Checked ? dqAnswerYes.Text : dqAnswerNo.Text;
                else
                    return "";
            }
            set
            {
                //Not used for this control
            }
        }

        /// <summary>
        /// Get/Set the question text that displays.
        /// </summary>
        public string QuestionText
        {
            get { return dqQuestion.Text; }
            set { dqQuestion.Text = value; }
        }

        /// <summary>
        /// Get/Set Control Id. This Id is used to retrieve the value from the control when saving the information.
        /// </summary>
        public string Id
        {
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// Need to implement for IxcDQControls interface
        /// </summary>
        public string ListItems
        {
            set { }
        }

        /// <summary>
        /// Required
        /// </summary>
        public bool Required
        {
            get
            {
                return lblRequired.Text == "*";
            }
            set
            {
                if (value)
                {
                    lblRequired.Text = "*";
                }
                else
                {
                    lblRequired.Text = "";
                }
            }
        }

        /// <summary>
        /// Tells whether the control is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Reports enabled only when both buttons are; the setter always keeps them in
                // step.
                return dqAnswerYes.Enabled && dqAnswerNo.Enabled;
            }

            set
            {
                dqAnswerYes.Enabled = value;
                dqAnswerNo.Enabled = value;
            }
        }

        #endregion

        protected void dqAnswer_CheckedChanged(object sender, EventArgs e)
        {
            // AnswerValue never returns null here, so the change is always raised, including when
            // neither button is checked and DBNull.Value is passed on.
            if (AnswerValue != null)
            {
                this.OnDynamicQuestionOnChange(this.Id, this.AnswerValue, this.AnswerText);
                // Refreshing the update panel after raising the change lets a partial postback
                // redraw the question with whatever listeners changed.
                updUC.Update();
            }
        }
    }

    /// <summary>
    /// Summary description for xcDQIntegerQuestion
    /// </summary>
    public class xcDQIntegerQuestion : xcDQBase, IxcDQControls
    {
        protected UpdatePanel updUC;
        protected Belvovan.Lib.xcLabel dqQuestion;
        protected Belvovan.Lib.xcNumericTextBox dqAnswer;
        protected Belvovan.Lib.xcLabel lblRequired;

        #region IxcDQControls Members

        /// <summary>
        /// Gets the data type of the control
        /// </summary>
        public xcDQDataTypes DataType
        {
            get { return xcDQDataTypes.Integer; }
        }

        /// <summary>
        /// Get/Set the value associated with the answer.
        /// </summary>
        public object AnswerValue
        {
            get
            {
                // A blank or all-space entry is reported as null so an empty number is not saved
                // as text. Any other entry is returned as the raw string, not converted to an
                // integer.
                if (dqAnswer.Text.Trim() == string.Empty)
                    return null;

                return dqAnswer.Text;
            }
            set
            {
                if (value == null)
                    dqAnswer.Text = string.Empty;
                else
                    dqAnswer.Text = value.ToString();
            }
        }

        /// <summary>
        /// Get/Set the string associated with the answer.
        /// </summary>
        public string AnswerText
        {
            get
            {
                // Returns "" rather than null for a blank entry, so callers can always use the
                // text without a null check.
                if (dqAnswer.Text.Trim() == string.Empty)
                    return "";

                return dqAnswer.Text;
            }
            set
            {
                //Not used for this control
            }
        }

        /// <summary>
        /// Get/Set the question text that displays.
        /// </summary>
        public string QuestionText
        {
            get { return dqQuestion.Text; }
            set { dqQuestion.Text = value; }
        }

        /// <summary>
        /// Get/Set Control Id. This Id is used to retrieve the value from the control when saving the information.
        /// </summary>
        public string Id
        {
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// Need to implement for IxcDQControls interface
        /// </summary>
        public string ListItems
        {
            set { }
        }

        /// <summary>
        /// Required
        /// </summary>
        public bool Required
        {
            get
            {
                return lblRequired.Text == "*";
            }
            set
            {
                if (value)
                {
                    lblRequired.Text = "*";
                }
                else
                {
                    lblRequired.Text = "";
                }
            }
        }

        /// <summary>
        /// Tells whether the control is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return dqAnswer.Enabled;
            }

            set
            {
                dqAnswer.Enabled = value;
            }
        }

        #endregion

        /// <summary>
        /// Handle TextChanged event for dqAnswer control
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected void dqAnswer_TextChanged(object sender, EventArgs e)
        {
            // Unlike the other controls, this raises the change without checking AnswerValue, so
            // clearing the box passes null on to listeners.
            this.OnDynamicQuestionOnChange(this.Id, this.AnswerValue, this.AnswerText);
            updUC.Update();
        }
    }

    /// <summary>
    /// Summary description for xcDQLongStringQuestion
    /// </summary>
    public class xcDQLongStringQuestion : xcDQBase, IxcDQControls
    {
        protected UpdatePanel updUC;
        protected Belvovan.Lib.xcLabel dqQuestion;
        protected Belvovan.Lib.xcTextBox dqAnswer;
        protected Belvovan.Lib.xcLabel lblRequired;

        #region IxcDQControls Members

        /// <summary>
        /// Gets the data type of the control
        /// </summary>
        public xcDQDataTypes DataType
        {
            get { return xcDQDataTypes.String; }
        }

        /// <summary>
        /// Get/Set the value associated with the answer.
        /// </summary>
        public object AnswerValue
        {
            get
            {
                // Whitespace is returned as typed here, while AnswerText returns "" for a blank
                // entry, so the two can differ for the same input.
                return dqAnswer.Text;
            }
            set
            {
                if (value == null)
                    dqAnswer.Text = string.Empty;
                else
                    dqAnswer.Text = value.ToString();
            }
        }

        /// <summary>
        /// Get/Set the string associated with the answer.
        /// </summary>
        public string AnswerText
        {
            get
            {
                if (dqAnswer.Text.Trim() == string.Empty)
                    return "";

                return dqAnswer.Text;
            }
            set
            {
                //Not used for this control
            }
        }

        /// <summary>
        /// Get/Set the question that displays.
        /// </summary>
        public string QuestionText
        {
            get { return dqQuestion.Text; }
            set { dqQuestion.Text = value; }
        }

        /// <summary>
        /// Get/Set Control Id. This Id is used to retrieve the value from the control when saving the information.
        /// </summary>
        public string Id
        {
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// Need to implement for IxcDQControls interface
        /// </summary>
        public string ListItems
        {
            set { }
        }

        /// <summary>
        /// Required
        /// </summary>
        public bool Required
        {
            get
            {
                return lblRequired.Text == "*";
            }
            set
            {
                if (value)
                {
                    lblRequired.Text = "*";
                }
                else
                {
                    lblRequired.Text = "";
                }
            }
        }

        /// <summary>
        /// Tells whether the control is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return dqAnswer.Enabled;
            }

            set
            {
                dqAnswer.Enabled = value;
            }
        }

        #endregion

        /// <summary>
        /// Handles TextChanged event for dqAnswer control.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">e</param>
        protected void dqAnswer_TextChanged(object sender, EventArgs e)
        {
            // Text is never null for a posted text box in the shown code, so this check does not
            // stop empty answers from being reported.
            if (AnswerValue != null)
            {
                this.OnDynamicQuestionOnChange(this.Id, this.AnswerValue, this.AnswerText);
                updUC.Update();
            }
        }
    }

    /// <summary>
    /// Summary description for xcDQStringQuestion
    /// </summary>
    public class xcDQStringQuestion : xcDQBase, IxcDQControls
    {
        protected UpdatePanel updUC;
        protected Belvovan.Lib.xcLabel dqQuestion;
        protected Belvovan.Lib.xcTextBox dqAnswer;
        protected Belvovan.Lib.xcLabel lblRequired;

        #region IxcDQControls Members

        /// <summary>
        /// Gets the data type of the control
        /// </summary>
        public xcDQDataTypes DataType
        {
            get { return xcDQDataTypes.String; }
        }

        /// <summary>
        /// Get/Set the value associated with the answer.
        /// </summary>
        public object AnswerValue
        {
            get
            {
                return dqAnswer.Text;
            }
            set
            {
                if (value == null)
                    dqAnswer.Text = string.Empty;
                else
                    dqAnswer.Text = value.ToString();
            }
        }

        /// <summary>
        /// Get/Set the string associated with the answer.
        /// </summary>
        public string AnswerText
        {
            get
            {
                if (dqAnswer.Text.Trim() == string.Empty)
                    return "";

                return dqAnswer.Text;
            }
            set
            {
                //Not used for this control
            }
        }

        /// <summary>
        /// Get/Set the question text that displays.
        /// </summary>
        public string QuestionText
        {
            get { return dqQuestion.Text; }
            set { dqQuestion.Text = value; }
        }

        /// <summary>
        /// Get/Set Control Id. This Id is used to retrieve the value from the control when saving the information.
        /// </summary>
        public string Id
        {
            get { return this.ID; }
            set { this.ID = value; }
        }

        /// <summary>
        /// IxcDQControls.ListItems
        /// </summary>
        public string ListItems
        {
            set { }
        }

        /// <summary>
        /// Required
        /// </summary>
        public bool Required
        {
            get
            {
                return lblRequired.Text == "*";
            }
            set
            {
                if (value)
                {
                    lblRequired.Text = "*";
                }
                else
                {
                    lblRequired.Text = "";
                }
            }
        }

        /// <summary>
        /// Tells whether the control is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return dqAnswer.Enabled;
            }

            set
            {
                dqAnswer.Enabled = value;

                if (value)
                {
                    // The style class follows the enabled state so a disabled box looks grayed
                    // out; this is the only control here that changes its style.
                    this.dqAnswer.CssClass = "TextBox";
                }
                else
                {
                    this.dqAnswer.CssClass = "GrayBox";
                }
            }
        }

        #endregion

        /// <summary>
        /// Handle TextChanged event for dqAnswer control
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected void dqAnswer_TextChanged(object sender, EventArgs e)
        {
            if (AnswerValue != null)
            {
                this.OnDynamicQuestionOnChange(this.Id, this.AnswerValue, this.AnswerText);
                updUC.Update();
            }
        }
    }

    /// <summary>
    /// Used to pass information back from the wizard when it completes.
    /// </summary>
    public class WizardCompleteArgs : EventArgs
    {
        /// <summary>
        /// True when the wizard was closed without finishing; policyName is then not expected to
        /// name a new policy.
        /// </summary>
        public bool bCancelled;
        public string policyName;

        /// <summary>
        /// Constructor for WizardCompleteArgs
        /// </summary>
        public WizardCompleteArgs(bool cancel, string pName)
        {
            bCancelled = cancel;
            policyName = pName;
        }
    }
}
