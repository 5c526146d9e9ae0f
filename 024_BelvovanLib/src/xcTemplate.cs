/*
 * Template that adds its fixed markup string to any container as one literal control each time it
 * is instantiated.
 */
using System.Web.UI;

namespace Belvovan.Lib
{
    public class xcTemplate : TemplateControl, ITemplate
    {
        private string _template;

        public xcTemplate(string template)
        {
            _template = template;
        }

        public void InstantiateIn(Control container)
        {
            LiteralControl theControl = new LiteralControl(_template);
            container.Controls.Add(theControl);
        }
    }
}
