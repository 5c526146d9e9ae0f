using System.Xml.Serialization;
using System.Web.Services.Protocols;
namespace Belvovan.AdminBridge.Lists {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CheckOutFileCompletedEventHandler(object sender, CheckOutFileCompletedEventArgs e);
}
