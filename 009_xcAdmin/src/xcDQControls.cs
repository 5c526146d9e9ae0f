namespace xcAdmin
{
    /// <summary>
    /// The kind of value a governance question's answer holds.
    /// </summary>
    public enum xcDQDataTypes
    {
        String,
        Integer,
        Double,
        Date,
        Currency,
        Boolean
    }

    /// <summary>
    /// What the governance wizard sets and reads on each dynamic question control.
    /// </summary>
    public interface IxcDQControls
    {
        xcDQDataTypes DataType { get; }
        object AnswerValue { get; set; }
        string AnswerText { get; set; }
        string QuestionText { get; set; }
        string Id { get; set; }
        string ListItems { set; }
        bool Required { get; set; }
        bool Enabled { get; set; }
    }

    public delegate void DynamicQuestionDataChangedEventHandler(object sender, DynamicQuestionDataChangedEventArgs e);

    public delegate void WizardCompletedEventHandler(object sender, WizardCompleteArgs e);
}
