/*
 * Defines six node kinds with consecutive integer values.
 */
namespace galsaRio.Logic
{
    public enum NodeType
    {
        /// <summary>
        /// Starting at 1 leaves the default value 0 unnamed, so WAP is 2 and USER is 6.
        /// </summary>
        FARM = 1,
        WAP,
        SITE,
        WEB,
        LIST,
        USER
    }
}
