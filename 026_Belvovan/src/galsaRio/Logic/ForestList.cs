/*
 * Holds forests in a string-to-string dictionary that starts empty.
 */
using System.Collections.Generic;


namespace galsaRio.Logic
{
    public class ForestList
    {
        public Dictionary<string, string> allForests = new Dictionary<string, string>();
    }
        
}
