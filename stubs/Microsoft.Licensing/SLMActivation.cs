// Stand-in for the licensing vendor's SDK: the runtime's activation services.
namespace Microsoft.Licensing
{
    public class SLMActivation
    {
        private readonly SLMRuntime runtime;

        internal SLMActivation(SLMRuntime runtime)
        {
            this.runtime = runtime;
        }

        public IActivationWizard CreateActivationDialog(string productName, string productVersion)
        {
            runtime.VerifySession();
            return new ActivationWizard(productName, productVersion);
        }
    }
}
