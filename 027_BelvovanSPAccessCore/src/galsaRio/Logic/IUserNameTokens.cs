namespace galsaRio.Logic
{
    /// <summary>
    /// The parts a user name is read into: the name itself, the bracket enclosing it and the
    /// separator between its values.
    /// </summary>
    public interface IUserNameTokens
    {
        string Name { get; set; }
        BracketType Bracket { get; set; }
        SeparatorType Separator { get; set; }
    }
}
