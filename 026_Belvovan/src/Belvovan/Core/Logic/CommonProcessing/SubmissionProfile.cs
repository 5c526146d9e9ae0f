namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// The profile, user and kind of one compliance submission.
    /// </summary>
    public class SubmissionProfile
    {
        public string ProfileId { get; set; }

        public string UserId { get; set; }

        public string SubmissionType { get; set; }
    }
}
