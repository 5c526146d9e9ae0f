/*
 * TextBox with a fallback CSS class and browser autocomplete always reported as disabled. For
 * multiline boxes with a MaxLength it adds client key and paste handlers plus a maxLength
 * attribute, because the rendered textarea does not get the server's MaxLength limit.
 */
using System;

namespace Belvovan.Lib
{
    [System.Web.UI.ToolboxData("<{0}:xcTextBox runat=server></{0}:xcTextBox>")]
    public class xcTextBox : System.Web.UI.WebControls.TextBox, IxcControl
    {
        public override string CssClass
        {
            get
            {
                if (base.CssClass == "")
                {
                    base.CssClass = GetDefaultClass();
                }
                return base.CssClass;
            }
            set
            {
                base.CssClass = value;
            }
        }

        /// <summary>
        /// The getter ignores what was set, so rendering always sees Disabled. A value that is set
        /// is stored on base but never read back through this property.
        /// </summary>
        public override System.Web.UI.WebControls.AutoCompleteType AutoCompleteType
        {
            get { return System.Web.UI.WebControls.AutoCompleteType.Disabled; }
            set { base.AutoCompleteType = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            LibCommon.SetClass(this);
            // Applies only to multiline mode with a positive MaxLength; a single-line box already
            // renders its own maxlength.
            if (this.MaxLength > 0 && TextMode == System.Web.UI.WebControls.TextBoxMode.MultiLine)
            {
                Attributes.Add("onkeypress", "doKeypress(this);");
                //IE
                Attributes.Add("onbeforepaste", "doBeforePaste(this);");
                //Firefox
                Attributes.Add("onpaste", "doPaste(this);");

                // Exposes the limit to the client handlers as an attribute, for example
                // maxLength="200".
                this.Attributes.Add("maxLength", this.MaxLength.ToString());
            }
            base.OnPreRender(e);
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (TextMode == System.Web.UI.WebControls.TextBoxMode.Password)
            {
                string text = string.Empty;
                if (text.Length > 0)
                {
                    writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Value, text);
                }
            }
        }

        public string GetDefaultClass()
        {
            return "TextBox";
        }
    }
}
