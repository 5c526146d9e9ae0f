using System.Threading.Tasks;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines an Brabefen.Cloud.Core.Server.Interfaces.OnBeforeRetryHandler delegate.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate Task OnBeforeRetryHandler(object sender, OnBeforeRetryEventArgs args);
}
