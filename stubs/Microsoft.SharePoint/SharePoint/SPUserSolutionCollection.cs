// Stand-in for Microsoft.SharePoint.SPUserSolutionCollection: the sandboxed solutions activated in a
// site collection; Add activates one, Remove deactivates it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPUserSolutionCollection : IEnumerable<SPUserSolution>
    {
        private readonly List<SPUserSolution> solutions = new List<SPUserSolution>();

        internal SPUserSolutionCollection()
        {
        }

        public int Count { get { return solutions.Count; } }

        public SPUserSolution this[Guid solutionId] { get { return solutions.Find(s => s.SolutionId == solutionId); } }

        public SPUserSolution Add(Guid solutionId, string name)
        {
            SPUserSolution solution = this[solutionId];
            if (solution == null)
                solutions.Add(solution = new SPUserSolution(solutionId, name));
            solution.Status = SPUserSolutionStatus.Activated;
            return solution;
        }

        public void Remove(SPUserSolution solution)
        {
            solution.Status = SPUserSolutionStatus.Deactivated;
            solutions.Remove(solution);
        }

        public IEnumerator<SPUserSolution> GetEnumerator()
        {
            return solutions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
