/*
 * Drives the running web app over HTTP from outside. WebAppFixture finds serve.sh by walking up
 * from the test binaries, starts the server once for the whole test class, polls Error.aspx until
 * it stops answering 502, and runs the script with stop when xUnit disposes it. Every test goes
 * through Get, which sends one request without following redirects and turns any answer, error
 * statuses included, into an Answer. A request that gets no response at all is reported as status
 * 502, the same value the fixture waits through.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>Serves the web app once through 009_xcAdmin/serve.sh (nginx + fastcgi-mono-server4) and stops it after.</summary>
    public class WebAppFixture : IDisposable
    {
        /// <summary>
        /// Every request path is relative to this root, so the server serve.sh starts has to answer
        /// on this port.
        /// </summary>
        public const string Root = "http://127.0.0.1:8090/_layouts/Belvovan/";
        private readonly string script;

        public WebAppFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one folder at a time until a parent contains 009_xcAdmin/serve.sh. TrimEnd
            // drops a trailing separator so GetDirectoryName returns the parent and not the same
            // folder. If no folder up to the root has the script, the walk ends in an exception.
            while (!File.Exists(Path.Combine(dir, "009_xcAdmin", "serve.sh")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            script = Path.Combine(dir, "009_xcAdmin", "serve.sh");
            // Runs serve.sh with no arguments to start the server; Run only waits for the script
            // to exit, so the site may not answer yet.
            Run("");
            // Polls at most 60 times, one second apart. A 502 means either Get could not connect
            // or the server answered 502. After 60 tries the constructor returns anyway, and the
            // tests run against whatever answers.
            for (int i = 0; i < 60 && WebAppTests.Get("Error.aspx").Status == 502; i++)
                Thread.Sleep(1000);
        }

        private void Run(string args)
        {
            // The script path is quoted so that a folder name with spaces stays one argument to
            // bash.
            using (Process p = Process.Start(new ProcessStartInfo("bash", "\"" + script + "\" " + args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>
        /// Stops the server through the same script after the last test in the class.
        /// </summary>
        public void Dispose() { Run("stop"); }
    }

    public class WebAppTests : IClassFixture<WebAppFixture>
    {
        /// <summary>
        /// Location is null when the response has no such header.
        /// </summary>
        public struct Answer { public int Status; public string Location; public string Body; }

        /// <summary>
        /// method defaults to GET, and a body is only written when one is given. A body with
        /// soapAction goes out as UTF-8 XML with a quoted SOAPAction under the tempuri namespace;
        /// any other body is sent as JSON.
        /// </summary>
        public static Answer Get(string path, string method = "GET", string body = null, string soapAction = null)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(WebAppFixture.Root + path);
            req.Method = method;
            // Redirects are not followed, so tests can check the 302 and its Location themselves.
            req.AllowAutoRedirect = false;
            // 300000 ms, five minutes, for both the response and each read, so slow first requests
            // are not cut off.
            req.Timeout = req.ReadWriteTimeout = 300000;
            if (body != null)
            {
                req.ContentType = soapAction != null ? "text/xml; charset=utf-8" : "application/json";
                if (soapAction != null) req.Headers["SOAPAction"] = "\"http://tempuri.org/" + soapAction + "\"";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse resp;
            // HttpWebRequest throws for 4xx and 5xx statuses. The first catch takes the response
            // carried by the exception so such statuses reach the test, and only a failure with no
            // response becomes 502.
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
            catch (WebException) { return new Answer { Status = 502 }; }
            using (resp)
            using (StreamReader r = new StreamReader(resp.GetResponseStream()))
                return new Answer { Status = (int)resp.StatusCode, Location = resp.Headers["Location"], Body = r.ReadToEnd() };
        }

        [Fact]
        public void MainPageReachesTheAdminDatabaseAndShowsTheErrorPage()
        {
            // The session is made in the admin database, then the licence check refuses (or, with no SQL Server stand-in
            // running, the connection fails): either way Application_Error sends to Error.aspx.
            Answer main = Get("xcMain.aspx");
            // EndsWith is case-sensitive, so the lowercase folder in the expected path must match
            // the redirect exactly.
            Assert.Equal(302, main.Status);
            Assert.EndsWith("/_layouts/belvovan/Error.aspx", main.Location);
            Answer error = Get("Error.aspx");
            Assert.Equal(200, error.Status);
            Assert.Contains("txtError", error.Body);
        }

        [Fact]
        public void LicencePageFindsNoLicence()
        {
            // The licence page handles the missing licence itself and answers 200 with its own
            // message, not a redirect.
            Answer page = Get("velsaRa/cpLicenseInfo.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("Not able to retrieve license info", page.Body);
        }

        [Fact]
        public void LoginPageShowsItsForm()
        {
            Answer page = Get("Helper/CPLogin.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("Login_CP_UserName", page.Body);
        }

        [Fact]
        public void ActionServiceDescribesItselfAndRefusesAWrongHeaderKey()
        {
            // The WSDL must list IsAvailable before the call below is tried.
            Assert.Contains("IsAvailable", Get("xcActionSvc.asmx?wsdl").Body);
            string call = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<soap:Header><xcSoapHeader xmlns=\"http://tempuri.org/\"><xcHdrKy>wrong</xcHdrKy></xcSoapHeader></soap:Header>"
                + "<soap:Body><IsAvailable xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";
            // The refusal comes back as status 500, and Get keeps the body so the message can be
            // checked.
            Answer answer = Get("xcActionSvc.asmx", "POST", call, "IsAvailable");
            Assert.Equal(500, answer.Status);
            Assert.Contains("You are not authorized to access this service", answer.Body);
        }

        [Fact]
        public void ActionServiceAnswersTheHeaderKeyAfterInitializingTheApplication()
        {
            // CheckSecurity initializes the application, which calls the navigation service over WCF through
            // the client endpoint web.config names, as the farm's jobs and xcUtilities find it.
            string call = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<soap:Header><xcSoapHeader xmlns=\"http://tempuri.org/\"><xcHdrKy>" + xcStandardLib.xcActionStd.rAction() + "</xcHdrKy></xcSoapHeader></soap:Header>"
                + "<soap:Body><IsAvailable xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";
            // The header carries the value of xcStandardLib.xcActionStd.rAction(), which this test
            // expects the service to accept; only the result element is checked, not the status.
            Answer answer = Get("xcActionSvc.asmx", "POST", call, "IsAvailable");
            Assert.Contains("<IsAvailableResult>true</IsAvailableResult>", answer.Body);
        }

        [Fact]
        public void ActionsWcfServicePublishesItsContract()
        {
            // Asking the svc endpoint for ?wsdl makes the WCF service publish its contract, which
            // must name IActionsService.
            Answer wsdl = Get("ActionsService.svc?wsdl");
            Assert.Equal(200, wsdl.Status);
            Assert.Contains("IActionsService", wsdl.Body);
        }

        [Fact]
        public void ApiRouteRefusesACallWithoutTheApiHeader()
        {
            // An empty JSON object is posted with no API header.
            Answer answer = Get("api/Scheduling/GetTaskStatus", "POST", "{}");
            Assert.Equal(401, answer.Status);
            Assert.Contains("Authorization has been denied", answer.Body);
        }
        /// <summary>One page of each functional area: it runs its code-behind up to the admin database and
        /// the product's error handling sends it to Error.aspx, or it answers itself.</summary>
        [Theory]
        [InlineData("xcSelection.aspx")]
        [InlineData("PeopleEditior.aspx")]
        [InlineData("xcPermsManagement.aspx")]
        [InlineData("xcGroupManager.aspx")]
        [InlineData("xcUserMgr.aspx")]
        [InlineData("xcBackupRestore.aspx")]
        [InlineData("xcSiteMgr.aspx")]
        [InlineData("xcMove.aspx")]
        [InlineData("xcExecuteXml.aspx")]
        [InlineData("xcManagedMetadata.aspx")]
        [InlineData("xcSPAlertMgr.aspx")]
        [InlineData("xcAuditMgr.aspx")]
        [InlineData("xcStorageMaintenance.aspx")]
        [InlineData("xcScheduleMonitor.aspx")]
        [InlineData("xcReport.aspx")]
        [InlineData("selraDex/Web/CallSL.aspx")]
        [InlineData("xcGovernanceAdmin.aspx")]
        [InlineData("xcPolicyMgr.aspx")]
        [InlineData("ProvisioningManager.aspx")]
        [InlineData("cpSubmitPIIAnalysis.aspx")]
        [InlineData("GDPRDashboard.aspx")]
        [InlineData("xcAnomalousActivitySetup.aspx")]
        [InlineData("xcFarmEdit.aspx")]
        [InlineData("ViewCPLog.aspx")]
        [InlineData("UploaderPage.aspx")]
        [InlineData("Form1.aspx")]
        public void AreaPageRunsItsCodeBehind(string page)
        {
            Answer answer = Get(page);
            // A page passes if it answers 200 itself or is redirected to Error.aspx; the message
            // names the page and its status, so a failing row shows which page broke.
            Assert.True(answer.Status == 200 || (answer.Status == 302 && answer.Location.EndsWith("/Error.aspx")), page + ": " + answer.Status);
        }

        [Fact]
        public void DashboardLinksCarryTheSession()
        {
            // The last path segment, s1, is the session, and the provisioning link must carry it
            // in its query string and open in a new window.
            Answer answer = Get("UI/Dashboard/Index/s1");
            Assert.Contains("CPSiteProvisioning.aspx?SessionId=s1\" target=\"_blank\"", answer.Body);
        }
    }
}
