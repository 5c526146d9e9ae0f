namespace Belvovan.CommonCore.DataContracts.REST.Dashboard
{
    /// <summary>
    /// One summary tile of the dashboard: its caption, its value and the image shown with it.
    /// </summary>
    public class SummaryElement
    {
        public SummaryElement()
        {
        }

        public SummaryElement(string name, string value, string image)
        {
            this.name = name;
            this.value = value;
            this.image = image;
        }

        public string name { get; set; }
        public string value { get; set; }
        public string image { get; set; }
    }
}
