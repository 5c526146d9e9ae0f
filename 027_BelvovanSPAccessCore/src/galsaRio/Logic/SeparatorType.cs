namespace galsaRio.Logic
{
    /// <summary>
    /// The separator between the values of a multi-value user name; None (the default) for a single name.
    /// </summary>
    public enum SeparatorType
    {
        None = 0,
        Comma,
        SemiColon
    }
}
