namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A search term sent to the compliance service to be created, with the regular expression it uses.
    /// </summary>
    public class SubQuestionsInfo
    {
        public string Title { get; set; }

        public string SubQuestionDesc { get; set; }

        public int Visibility { get; set; }

        public int RegexId { get; set; }

        public int SubQuestionID { get; set; }
    }
}
