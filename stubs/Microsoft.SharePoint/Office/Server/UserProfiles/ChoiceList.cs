// Stand-in for Microsoft.Office.Server.UserProfiles.ChoiceList: the choices of a profile property.
using System.Collections.Generic;

namespace Microsoft.Office.Server.UserProfiles
{
    public class ChoiceList
    {
        private readonly List<string> terms = new List<string>();

        public string[] GetAllTerms(bool sort)
        {
            List<string> all = new List<string>(terms);
            if (sort) all.Sort();
            return all.ToArray();
        }
    }
}
