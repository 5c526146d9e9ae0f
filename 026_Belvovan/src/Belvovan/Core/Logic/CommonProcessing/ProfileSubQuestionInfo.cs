namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A search term of a compliance profile as the profile editor holds it.
    /// </summary>
    public class ProfileSubQuestionInfo
    {
        public int SubQuestionId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int Visibility { get; set; }

        public int Weight { get; set; }
    }
}
