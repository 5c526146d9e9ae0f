using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// The kinds of lists that setting list properties leaves alone, each with the list names or
    /// templates it covers.
    /// </summary>
    public static class ACSetListProperties
    {
        public static Dictionary<ExcludedListTypes, List<string>> GetExcludedListTypesDictionary()
        {
            Dictionary<ExcludedListTypes, List<string>> excluded = new Dictionary<ExcludedListTypes, List<string>>();
            foreach (ExcludedListTypes kind in Enum.GetValues(typeof(ExcludedListTypes)))
            {
                excluded.Add(kind, new List<string>());
            }
            return excluded;
        }
    }
}
