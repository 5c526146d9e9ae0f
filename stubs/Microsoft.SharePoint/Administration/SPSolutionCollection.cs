// Stand-in for Microsoft.SharePoint.Administration.SPSolutionCollection: the solutions of the farm, by
// name or id.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private readonly List<SPSolution> solutions = new List<SPSolution>();
        private readonly SPFarm farm;

        internal SPSolutionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public int Count { get { return solutions.Count; } }

        public SPSolution this[string name] { get { return solutions.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public SPSolution this[Guid id] { get { return solutions.Find(s => s.Id == id); } }

        /// <summary>Adds the solution package at the path; a package of the same name is refused.</summary>
        public SPSolution Add(string path)
        {
            // The package file is never read in this stub, so a missing file is accepted and the
            // Contains flags stay false, unlike SharePoint, which reads and checks the package.
            if (this[System.IO.Path.GetFileName(path)] != null)
                throw new SPException("A solution named " + System.IO.Path.GetFileName(path) + " is already in the farm.");
            SPSolution solution = new SPSolution(path, farm);
            solutions.Add(solution);
            return solution;
        }

        public void Remove(string name)
        {
            solutions.RemoveAll(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<SPSolution> GetEnumerator()
        {
            return solutions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
