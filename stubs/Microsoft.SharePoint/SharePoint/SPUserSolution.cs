// Stand-in for Microsoft.SharePoint.SPUserSolution: a sandboxed solution of a site collection.
using System;

namespace Microsoft.SharePoint
{
    public class SPUserSolution
    {
        internal SPUserSolution(Guid solutionId, string name)
        {
            SolutionId = solutionId;
            Name = name;
            Status = SPUserSolutionStatus.Activated;
        }

        public Guid SolutionId { get; private set; }
        public string Name { get; private set; }
        public SPUserSolutionStatus Status { get; internal set; }
    }
}
