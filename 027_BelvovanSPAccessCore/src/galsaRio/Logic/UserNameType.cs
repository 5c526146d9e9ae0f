namespace galsaRio.Logic
{
    /// <summary>
    /// The shape of a user name: a plain (or claims) login, several logins separated by commas or
    /// semicolons, or a login enclosed in brackets.
    /// </summary>
    public enum UserNameType
    {
        Normal = 0,
        MultiValue,
        Enclosed
    }
}
