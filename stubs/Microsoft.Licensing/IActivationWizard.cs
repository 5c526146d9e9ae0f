// Stand-in for the licensing vendor's SDK: the activation dialog a product opens.
using System;
using System.Windows.Forms;

namespace Microsoft.Licensing
{
    public interface IActivationWizard : IDisposable
    {
        ActivationWizardOperation SelectedOperation { get; set; }

        string LicenseKey { get; set; }

        void NavigateToPage(ActivationWizardPage page, bool skipPrevious);

        DialogResult ShowDialog(IWin32Window owner);
    }
}
