// Stand-in for the licensing vendor's SDK: the licensing runtime of a protected product
// (its permutation), with a session on one product and version.
using System;

namespace Microsoft.Licensing
{
    public class SLMRuntime
    {
        public SLMRuntime(string permutationId)
        {
            PermutationId = permutationId;
            Licenses = new SLMLicenses(this);
            Activation = new SLMActivation(this);
        }

        public string PermutationId { get; private set; }

        public string ProductName { get; private set; }

        public string ProductVersion { get; private set; }

        public SLMLicenses Licenses { get; private set; }

        public SLMActivation Activation { get; private set; }

        public void OpenSession(string productName, string productVersion)
        {
            ProductName = productName;
            ProductVersion = productVersion;
        }

        internal void VerifySession()
        {
            if (ProductName == null)
                throw new InvalidOperationException("No licensing session is open.");
        }
    }
}
