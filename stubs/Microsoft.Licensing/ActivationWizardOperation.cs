// Stand-in for the licensing vendor's SDK: what the activation dialog is asked to do.
namespace Microsoft.Licensing
{
    public enum ActivationWizardOperation
    {
        Install,
        ConnectManualMeans
    }
}
