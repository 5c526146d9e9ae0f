// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.CustomTraceListenerData: the
// configuration data type of custom trace listeners (named by ConfigurationElementType).
namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class CustomTraceListenerData
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Formatter { get; set; }
    }
}
