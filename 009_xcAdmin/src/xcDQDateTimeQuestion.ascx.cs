/*
 * Presents a question as a date-time picker, exposing the picked date as the answer value and its
 * string form as the answer text; a date change raises the shared change event and refreshes the
 * update panel.
 */
using Belvovan.Lib;
using System;

namespace xcAdmin
{
    public partial class xcDQDateTimeQuestion : xcDQBase, IxcDQControls
    {
        #region IxcDQControls Members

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
                return dqAnswer.SelectedDate;
            }
            set
            {
                // Null leaves the current date in place; any other value goes through its string
                // form and DateTime.Parse under the current culture, so day and month order
                // follows the server culture and unparseable text throws FormatException.
                if (value != null)
                {
                    dqAnswer.SelectedDate = DateTime.Parse(value.ToString()); // Convert the passed on value into DateTime
                }
            }
        }

        public string AnswerText
        {
            get
            {
                // With no date the text is empty; otherwise it is the date's default string form,
                // which depends on the current culture.
                if (dqAnswer.SelectedDate == null)
                    return "";
                else
                    return dqAnswer.SelectedDate.ToString();
            }

            // Ignored; the text is always derived from the picked date.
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
                return dqAnswer.Enabled;
            }
            set
            {
                dqAnswer.Enabled = value;
            }
        }

        protected void dqAnswer_SelectedDateChanged(object sender, EventArgs e)
        {
            // The event fires only while the picker reports a date, so clearing the picker raises
            // nothing.
            if (AnswerValue != null)
            {
                OnDynamicQuestionOnChange(Id, AnswerValue, AnswerText);
                updUC.Update();
            }
        }
        #endregion
    }
}
