namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A regular expression sent to the compliance service to be created.
    /// </summary>
    public class RegExTerm
    {
        public string Name { get; set; }

        public string RegularExpression { get; set; }

        public int Visibility { get; set; }
    }
}
