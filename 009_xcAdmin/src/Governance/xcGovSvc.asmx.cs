/*
 * Script-callable POST web methods behind the governance policy editor, each a thin wrapper over
 * GovernancePolicy or Navigation. Pending policy changes live in a cache keyed by session and
 * policy IDs: SavePolicy commits them, DeleteRule edits them, and CancelChanges discards them.
 * CancelChanges uses the same ClearCache call that the categories page makes on first load. The
 * menu and rule methods return their results already serialized to JSON strings by
 * JavaScriptSerializer.
 */
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.UI;
using Belvovan.Core.Logic.Navigation;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.Lib;
using Belvovan.Services;

namespace xcAdmin.Governance
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class xcGovSvc : WebService
    {
        public xcSoapHeader xcSoapHead;

        [WebMethod]
        [TraceExtension]
        [ScriptMethod(UseHttpGet = false)]
        public string SavePolicy(string user, string policyId, string policyName, string sessionId)
        {
            // The save result is returned as its ToString text, so callers receive a string
            // whatever type SaveGovernancePolicy returns.
            return GovernancePolicy.SaveGovernancePolicy(policyId, policyName, sessionId).ToString();
        }

        [WebMethod]
        [TraceExtension]
        [ScriptMethod(UseHttpGet = false)]
        public string DeleteRule(string user, string policyId, string ruleId, string sessionId)
        {
            return GovernancePolicy.DeletePolicyRule(policyId, ruleId, sessionId);
        }

        [WebMethod]
        [TraceExtension]
        [ScriptMethod(UseHttpGet = false, ResponseFormat = ResponseFormat.Json)]
        public string GetGovernanceMenus(string user, string culture, string sessionId, string policyId)
        {
            var menus = Navigation.GetGovernanceMenus(user, culture);
            var menuserialzer = new JavaScriptSerializer();
            return menuserialzer.Serialize(menus);
        }

        [WebMethod]
        [TraceExtension]
        [ScriptMethod(UseHttpGet = false, ResponseFormat = ResponseFormat.Json)]
        public string GetPolicyRules(string user, string policyId)
        {
            var rules = GovernancePolicy.GetPolicyRules(user, policyId);
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(rules);
        }

        [WebMethod]
        [TraceExtension]
        [ScriptMethod(UseHttpGet = false)]
        public string CancelChanges(string user, string policyId, string sessionId)
        {
            // Dropping the cached entry for this session and policy discards any unsaved edits.
            // The fixed OK reply carries no status from the clear itself.
            GovernancePolicy.ClearCache(sessionId, policyId);
            return "OK";
        }
    }
}
