namespace galsaRio.Logic
{
    /// <summary>
    /// The bracket a user name is enclosed in ("&lt;claim&gt;", "[name]" ...); None (the default) when it has none.
    /// </summary>
    public enum BracketType
    {
        None = 0,
        Angle,
        Curly,
        Round,
        Square
    }
}
