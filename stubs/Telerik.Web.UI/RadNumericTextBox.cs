// Stand-in for Telerik.Web.UI.RadNumericTextBox (Telerik UI for ASP.NET AJAX): a number input; the posted text is read back as a number.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadNumericTextBox : TextBox
    {
        private readonly NumberFormat numberFormat = new NumberFormat();

        public double? Value
        {
            get
            {
                double value;
                return double.TryParse(Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
            }
            set { Text = value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : ""; }
        }

        public object DbValue
        {
            get { return Value.HasValue ? (object)Value.Value : null; }
            set { Value = value == null || value == DBNull.Value ? (double?)null : Convert.ToDouble(value); }
        }

        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public bool ShowSpinButtons { get; set; }
        public string EmptyMessage { get; set; }
        public string Skin { get; set; }
        public NumericType Type { get; set; }
        public double IncrementSettingsStep { get; set; } = 1;
        public NumberFormat NumberFormat { get { return numberFormat; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Renders a browser number input, whereas Telerik uses a text input that its own
            // client script formats and checks. ShowSpinButtons, EmptyMessage, Type and
            // IncrementSettingsStep have no effect here.
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "number");
            if (MinValue > double.MinValue) writer.AddAttribute("min", MinValue.ToString(CultureInfo.InvariantCulture));
            if (MaxValue < double.MaxValue) writer.AddAttribute("max", MaxValue.ToString(CultureInfo.InvariantCulture));
            writer.AddAttribute("step", numberFormat.DecimalDigits > 0 ? Math.Pow(10, -numberFormat.DecimalDigits).ToString(CultureInfo.InvariantCulture) : "1");
            base.AddAttributesToRender(writer);
        }
    }
}
