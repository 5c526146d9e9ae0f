/*
 * Checks the UpdateInstallerUI assembly only where it loads here. App's Main is expected to fail
 * on the WPF assembly. InstallerData is built by reflection and round-tripped through
 * XmlSerializer: the SQL password must not appear as written in the file, yet both passwords must
 * read back as plain text through the PlainText properties.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>
    /// 025_UpdateInstallerUI: Mono has no WPF (PresentationFramework, PresentationCore) and skips
    /// the reference assemblies, so App, MainWindow, MessageListener and Updater cannot load here;
    /// what runs is the Data.xml the setup's command line is built from.
    /// </summary>
    public class UpdaterTests
    {
        [Fact]
        public void StartStopsAtTheMissingWpfAssembly()
        {
            // ProgramRun keeps exceptions from inside Main in Thrown, so a throw reaching here
            // comes from loading App or finding its Main. e.ToString includes inner exceptions,
            // where the assembly name appears.
            var e = Assert.ThrowsAny<Exception>(() => ProgramRun.Main("UpdateInstallerUI", "UpdateInstallerUI.App", "setup.exe"));
            Assert.Contains("PresentationFramework", e.ToString());
        }

        [Fact]
        public void DataXmlGivesTheSetupItsSettingsAndPlainPasswords()
        {
            Type type = Assembly.Load("UpdateInstallerUI").GetType("xcAdmin.Logic.InstallerData", true);
            // dynamic binds each property access at run time, since the type is not known at
            // compile time.
            dynamic data = Activator.CreateInstance(type);
            data.PrimarySite = "http://127.0.0.1:81";
            data.Port = 81;
            data.ServiceAccount = @"DOMAIN\svc";
            // The password contains a quote and an @, which must survive escaping on the round
            // trip.
            data.ServiceAccountPassword = "p@ss\"word";
            data.DBServerName = "127.0.0.1";
            data.IsSqlLoginAuthentication = true;
            data.SqlUserLogin = "sa";
            data.SqlUserLoginPassword = "sqlpw";

            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Data.xml");
            try
            {
                var serializer = new XmlSerializer(type);
                using (var writer = new StreamWriter(file))
                    serializer.Serialize(writer, data);
                string xml = File.ReadAllText(file);
                // The SQL password must not appear as written in the saved XML.
                Assert.DoesNotContain("sqlpw", xml);

                dynamic read;
                using (TextReader reader = new StreamReader(file))
                    read = serializer.Deserialize(reader);
                // After deserializing, the PlainText properties must give back both passwords
                // exactly as set.
                Assert.Equal("p@ss\"word", (string)read.ServiceAccountPasswordPlainText);
                Assert.Equal("sqlpw", (string)read.SqlUserLoginPasswordPlainText);
                Assert.Equal(81, (int)read.Port);
                Assert.True((bool)read.IsSqlLoginAuthentication);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DataXmlSavedAgainAfterLoadingStillGivesPlainPasswords()
        {
            Type type = Assembly.Load("UpdateInstallerUI").GetType("xcAdmin.Logic.InstallerData", true);
            dynamic data = Activator.CreateInstance(type);
            data.ServiceAccountPassword = "p@ss\"word";
            data.SqlUserLoginPassword = "sqlpw";
            var serializer = new XmlSerializer(type);
            // Two rounds: the second serializes an object that was itself deserialized, so an
            // object loaded and saved again must still read back as plain text.
            for (int save = 0; save < 2; save++)
            {
                var xml = new StringWriter();
                serializer.Serialize(xml, data);
                data = serializer.Deserialize(new StringReader(xml.ToString()));
            }
            Assert.Equal("p@ss\"word", (string)data.ServiceAccountPasswordPlainText);
            Assert.Equal("sqlpw", (string)data.SqlUserLoginPasswordPlainText);
        }
    }
}
