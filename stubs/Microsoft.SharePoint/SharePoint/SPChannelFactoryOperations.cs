// Stand-in for Microsoft.SharePoint.SPChannelFactoryOperations: makes WCF channels to services that
// act as the signed-in user.
using System.ServiceModel;

namespace Microsoft.SharePoint
{
    public static class SPChannelFactoryOperations
    {
        /// <summary>Windows mode sends the process's Windows identity; claims mode leaves the credentials to the channel.</summary>
        public static void ConfigureCredentials<TChannel>(ChannelFactory<TChannel> channelFactory, SPServiceAuthenticationMode mode)
        {
            if (mode == SPServiceAuthenticationMode.Windows)
                channelFactory.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
        }

        public static TChannel CreateChannelActingAsLoggedOnUser<TChannel>(ChannelFactory<TChannel> channelFactory, EndpointAddress address)
        {
            return channelFactory.CreateChannel(address);
        }
    }
}
