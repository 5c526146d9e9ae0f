// Stand-in for Telerik.Web.UI.RadDatePicker (Telerik UI for ASP.NET AJAX): a date picker: a date input whose text is the selected date; the posted text is read back as a date.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadDatePicker : TextBox
    {
        private readonly RadDateInput dateInput;

        public RadDatePicker()
        {
            dateInput = new RadDateInput(this);
        MinDate = new DateTime(1980, 1, 1);
            MaxDate = new DateTime(2099, 12, 31);
        }

        protected virtual string InputType { get { return "date"; } }

        protected virtual string Format { get { return "yyyy-MM-dd"; } }

        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public string Skin { get; set; }
        public string Culture { get; set; }
        public RenderMode RenderMode { get; set; }
        public RadDateInput DateInput { get { return dateInput; } }
        /// <summary>
        /// EnableTyping and Culture are only stored in this stub: typing is always allowed and
        /// parsing uses the current culture, whereas in Telerik's picker they block typing and set
        /// the culture of the input.
        /// </summary>
        public bool EnableTyping { get; set; } = true;
        public DateTime FocusedDate { get; set; }

        public event SelectedDateChangedEventHandler SelectedDateChanged;

        /// <summary>The date shown; null while the input is empty or holds no date.</summary>
        public DateTime? SelectedDate
        {
            get
            {
                DateTime value;
                if (DateTime.TryParseExact(Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
                    || DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                {
                    return value;
                }
                return null;
            }
            set { Text = value.HasValue ? value.Value.ToString(Format, CultureInfo.InvariantCulture) : ""; }
        }

        public object DbSelectedDate
        {
            get { return SelectedDate.HasValue ? (object)SelectedDate.Value : null; }
            set { SelectedDate = value == null || value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(value); }
        }

        public void Clear()
        {
            Text = "";
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The old date is always passed as null here, while Telerik's picker reports the date
            // that was selected before.
            if (SelectedDateChanged != null) SelectedDateChanged(this, new SelectedDateChangedEventArgs(null, SelectedDate));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, InputType);
            writer.AddAttribute("min", MinDate.ToString(Format, CultureInfo.InvariantCulture));
            writer.AddAttribute("max", MaxDate.ToString(Format, CultureInfo.InvariantCulture));
            base.AddAttributesToRender(writer);
        }
    

        public RadCalendar Calendar { get { return calendar; } }

        private readonly RadCalendar calendar = new RadCalendar();
    

        /// <summary>The selected date in the validators' form (yyyy-MM-dd-HH-mm-ss); empty when no date is chosen.</summary>
        public string ValidationDate
        {
            get { return SelectedDate.HasValue ? SelectedDate.Value.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) : ""; }
        }
    }
}
