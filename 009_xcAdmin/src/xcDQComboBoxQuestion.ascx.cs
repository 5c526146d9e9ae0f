/*
 * Renders a question as a drop-down whose items come from an HTML-encoded XML list, and maps the
 * selection to an answer value and text. A placeholder item whose value is the Select resource or
 * the literal "Select" stands for no answer. When the user changes the selection, the control
 * raises the shared change event and refreshes its update panel.
 */
using Belvovan.CommonCore;
using Belvovan.Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Telerik.Web.UI;

namespace xcAdmin
{
    public partial class xcDQComboBoxQuestion : xcDQBase, IxcDQControls
    {
        #region IxcDQControls Members

        public xcDQDataTypes DataType
        {
            get
            {
                return xcDQDataTypes.Boolean;
            }
        }

        public object AnswerValue
        {
            get
            {
                // No selection and the placeholder both read as DBNull.Value, so callers that
                // store the answer get a database null instead of the placeholder text.
                if (dqAnswer.SelectedIndex == -1)
                    return DBNull.Value;
                if (dqAnswer.SelectedValue == xcAdminResources.Select ||
                    dqAnswer.SelectedValue == "Select")
                    return DBNull.Value;
                else
                    return dqAnswer.SelectedValue;
            }
            set
            {
                // Null resets to the placeholder, looked up by the resource value first and then
                // by the literal "Select"; if neither item exists, the text and selection are
                // cleared.
                if (value == null)
                {
                    RadComboBoxItem item = dqAnswer.FindItemByValue(xcAdminResources.Select);
                    if (item == null)
                        item = dqAnswer.FindItemByValue("Select");
                    if (item != null)
                    {
                        item.Selected = true;
                    }
                    else
                    {
                        dqAnswer.Text = null;
                        dqAnswer.ClearSelection();
                    }
                    return;
                }
                string val = value.ToString();
                // A value with no matching item leaves the current selection unchanged;
                // ClearSelection runs first so that only one item ends up selected.
                if (dqAnswer.FindItemByValue(val) != null)
                {
                    dqAnswer.ClearSelection();
                    dqAnswer.FindItemByValue(val).Selected = true;
                }
            }
        }

        public string AnswerText
        {
            get
            {
                if (dqAnswer.SelectedIndex == -1)
                    return "";
                // Returns the item's display text, not its value; an item with text "Yes" and
                // value "1" yields "Yes" here and "1" from AnswerValue.
                if (dqAnswer.SelectedValue == xcAdminResources.Select)
                    return "";
                else
                    return dqAnswer.SelectedItem.Text;
            }

            // Assignments are ignored; the text always follows the selected item.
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

        public string ListItems
        {
            set
            {
                SetXmlList(value);
            }
        }

        /// <summary>
        /// Expects markup that decodes to a root element with Item children carrying text and value
        /// attributes, so a root holding one Item with text Yes and value 1 yields a single item
        /// showing Yes; an Item missing either attribute throws NullReferenceException, and
        /// malformed XML throws from XElement.Parse.
        /// </summary>
        protected void SetXmlList(string xmlList)
        {
            //This resets the content of the combo list.
            //Do this instead of setting dqAnswer.Items = null;
            //Set items to null breaks the combobox entirely.
            dqAnswer.Items.Clear();

            // An empty or null list leaves the combo with no items at all, not even a placeholder.
            if (string.IsNullOrEmpty(xmlList))
                return;
            XElement xml = XElement.Parse(HttpUtility.HtmlDecode(xmlList));
            IEnumerable<RadComboBoxItem> list = xml.Elements("Item").Select(listitem => new RadComboBoxItem
            (
                listitem.Attribute("text").Value, listitem.Attribute("value").Value));

            if (list.Count() > 0)
                foreach (var item in list)
                {
                    dqAnswer.Items.Add(item);
                }
        }
        #endregion

        protected void dqAnswer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // AnswerValue yields DBNull rather than null for the placeholder, so the event is
            // raised for every selection change, including a return to the placeholder.
            if (AnswerValue != null)
            {
                OnDynamicQuestionOnChange(Id, AnswerValue, AnswerText);
                updUC.Update();
            }
        }
    }
}
