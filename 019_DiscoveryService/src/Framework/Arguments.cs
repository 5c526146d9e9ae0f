/*
 * Parses a command-line token array into name/value pairs and exposes them through a string
 * indexer. A token starting with "-", "--" or "/" names a parameter and may carry a value after
 * "=" or ":". A plain token that follows a bare name becomes that name's value. A name left
 * without a value is stored as "true", and only the first value seen for a name is kept.
 */
#region References
using System.Collections.Specialized;
using System.Text.RegularExpressions;
#endregion
namespace DiscoveryService.Framework
{
    public class Arguments
    {
        /// <summary>
        /// Keys in a StringDictionary are case-insensitive, so "-Mode" and "-mode" share one entry.
        /// </summary>
        StringDictionary Parameters;

        public Arguments(string[] Args)
        {
            Parameters = new StringDictionary();
            // Used with a limit of three pieces: "-name=value" gives ["", "name", "value"],
            // "-flag" gives ["", "flag"], and "--a:b=c" keeps the rest as "b=c".
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Strips one optional quote from each end of a value, so 'abc' becomes abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Holds a name seen without a value while it waits for the next token.
            string Parameter = null;
            string[] Parts;

            foreach (string Txt in Args)
            {
                // Only a token that starts with a name prefix is split; any other token is a value.
                Parts = (Txt.StartsWith("-") || Txt.StartsWith("/"))
                    ? Spliter.Split(Txt, 3)
                    : new string[] { Txt };

                switch (Parts.Length)
                {
                    // A value token is dropped when no name is waiting for it.
                    case 1:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;

                    // A new bare name closes the previous waiting name as a flag.
                    case 2:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parameters.Add(Parameter, "true");
                            }
                        }
                        Parameter = Parts[1];
                        break;
                    case 3:
                        {
                            if (Parameter != null)
                            {
                                if (!Parameters.ContainsKey(Parameter))
                                {
                                    Parameters.Add(Parameter, "true");
                                }
                            }
                            Parameter = Parts[1];
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[2] = Remover.Replace(Parts[2], "$1");
                                Parameters.Add(Parameter, Parts[2]);
                            }
                            Parameter = null;
                            break;
                        }
                }
            }
            // A bare name given as the last token, such as a final "-verbose", becomes "true".
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                {
                    Parameters.Add(Parameter, "true");
                }
            }
        }

        /// <summary>
        /// Returns null for a name that was never given.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return (Parameters[Param]);
            }
        }
    }
}
