// Stand-in for the licensing vendor's SDK: the pages of the activation dialog.
namespace Microsoft.Licensing
{
    public enum ActivationWizardPage
    {
        SelectPage,
        ActivationKey
    }
}
