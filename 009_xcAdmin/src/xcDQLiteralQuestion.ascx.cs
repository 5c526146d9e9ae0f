/*
 * Shows fixed text as a question with no input: the answer value and text both return the question
 * text, the setters for the answer and the list are ignored, and the control always reports itself
 * disabled.
 */
using Belvovan.CommonCore;
using Belvovan.Lib;
using System;
using System.Web.UI.WebControls;

namespace xcAdmin
{
    public partial class xcDQLiteralQuestion : xcDQBase, IxcDQControls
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
                // Returning the question text lets code that collects answers record the literal's
                // text like any other answer.
                return QuestionText;
            }
            set
            {
            }
        }

        public string AnswerText
        {
            get
            {
                return QuestionText;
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
        /// <summary>
        /// Required is carried only by the label text: "*" means required and anything else means
        /// not required.
        /// </summary>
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
                // Enabled is false whatever is assigned, because there is no input to enable.
                return false;
            }
            set
            {
            }
        }
        #endregion
    }
}
