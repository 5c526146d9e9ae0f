using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Belvovan.Lib;

namespace xcAdmin
{
    /// Interface and User Control for a RadioButtonList with data-bound XML listitems to be used as a Dynamic Question
    public class xcDQListBoxQuestion : xcDQBase, IxcDQControls
    {
        protected UpdatePanel updUC;
        protected xcLabel dqQuestion;
        protected RadioButtonList dqAnswer;
        protected xcLabel lblRequired;

        #region Interface-specific members

        /// DataType (Integer, String, DateTime, Boolean, etc.)
        /// <summary>Returns the datatype of the control (Boolean)</summary>
        public xcDQDataTypes DataType { get { return xcDQDataTypes.Boolean; } }

        /// <summary>
        /// Setting ListItems replaces all choices; there is no getter.
        /// </summary>
        public string ListItems { set { LoadXmlList(value); } }

        /// AnswerValue propterty.  
        /// <summary>AnswerValue is an object that stores the user's response to the question</summary>
        /// <remarks>Booleans should be stored as either 0 or 1 (True == 1)</remarks>
        public object AnswerValue
        {
            get
            {
                // With no choice selected the value is DBNull, not null.
                if (dqAnswer.SelectedIndex == -1)
                    return DBNull.Value;
                else
                {
                    return dqAnswer.SelectedValue;
                }
            }
            // Setting null clears the selection; a value that matches no item leaves the current
            // selection as it is.
            set
            {
                if (value == null)
                {
                    foreach (ListItem li in dqAnswer.Items)
                        li.Selected = false;
                }
                else
                {
                    string v = value.ToString();

                    if (dqAnswer.Items.FindByValue(v) != null)
                    {
                        dqAnswer.ClearSelection();
                        dqAnswer.Items.FindByValue(v).Selected = true;
                    }
                }
            }
        }

        /// AnswerText property.  * 
        /// <summary>Returns the text value of the answer (human-friendly) used for subscriptions and exports</summary>
        /// <remarks>Boolean representation is True/False</remarks>
        public string AnswerText
        {
            get
            {
                if (dqAnswer.SelectedIndex == -1)
                    return "";
                else
                {
                    return dqAnswer.SelectedItem.Text;
                }
            }
            set
            {
            }
        }

        /// the text for the label
        public string QuestionText { get { return dqQuestion.Text; } set { dqQuestion.Text = value; } }

        /// the hidden value for the item
        public string Id { get { return this.ID; } set { this.ID = value; } }

        /// <summary>
        /// Required is stored as the "*" marker in the label text.
        /// </summary>
        public bool Required { get { return (this.lblRequired.Text == "*" ? true : false); } set { if (value == true) { this.lblRequired.Text = "*"; } else { this.lblRequired.Text = ""; } } }

        /// Enabled property (Read/Write).  * 
        /// <summary>Gets/Sets the Enabled state of the RadioButtonList control on the page</summary>
        public bool Enabled { get { return dqAnswer.Enabled; } set { dqAnswer.Enabled = value; } }

        #endregion

        #region User Control-specific members

        // methods
        protected void LoadXmlList(string xmlList)
        {
            // Old items are cleared first, so an empty or null list leaves no choices.
            dqAnswer.Items.Clear();

            if (string.IsNullOrEmpty(xmlList))
                return;

            // The text is HTML-decoded before parsing; each Item element must have both text and
            // value attributes, or this throws.
            IEnumerable<ListItem> items = from listitem in XElement.Parse(HttpUtility.HtmlDecode(xmlList)).Elements("Item")
                                          select new ListItem(listitem.Attribute("text").Value, listitem.Attribute("value").Value);

            if (items.Count() > 0)
            {
                foreach (ListItem item in items)
                    dqAnswer.Items.Add(item);
            }
        }

        #endregion

        #region Event Handlers

        protected void dqAnswer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // AnswerValue is never null here (it is DBNull when nothing is selected), so this test
            // always passes.
            if (this.AnswerValue != null)
            {
                this.OnDynamicQuestionOnChange(this.Id, this.AnswerValue, this.AnswerText);
                // Refreshes only this control's update panel.
                this.updUC.Update();
            }
        }

        #endregion
    }
}
