// Stand-in for Microsoft.SharePoint.Administration.SPIisWebServiceApplication: a service application
// hosted in IIS; ConfigureServiceHost gives a WCF service host the credentials its callers use.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Microsoft.SharePoint.Administration
{
    public abstract class SPIisWebServiceApplication : SPServiceApplication
    {
        protected SPIisWebServiceApplication(string name) : base(name, null)
        {
        }

        /// <summary>Adds service credentials to the host (Windows or claims callers), where it has none.</summary>
        public static void ConfigureServiceHost(ServiceHostBase serviceHost, SPServiceAuthenticationMode authenticationMode)
        {
            if (serviceHost == null) throw new ArgumentNullException("serviceHost");
            ServiceCredentials credentials = serviceHost.Description.Behaviors.Find<ServiceCredentials>();
            if (credentials == null)
            {
                credentials = new ServiceCredentials();
                serviceHost.Description.Behaviors.Add(credentials);
            }
            credentials.WindowsAuthentication.AllowAnonymousLogons = false;
        }
    }
}
