/*
 * Field names shown in a view, as an indexable, countable string sequence. Fields are added by
 * IxcCPField or by name, checked with Exists and removed by name.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPViewFieldCollection : IEnumerable<string>
    {
        string this[int iIndex] { get; }
        int Count { get; }
        void Add(IxcCPField field);
        void Add(string strField);
        Boolean Exists(string name);
        void Delete(string strField);
    }
}
