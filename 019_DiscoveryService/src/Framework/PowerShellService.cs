using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using DiscoveryService.DataLayer;
using DiscoveryService.Common;
using System.Diagnostics;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Discovery Service Powershell class
    /// </summary>
    public class PowerShellService: IDiscoveryService
    {
        /// <summary>
        /// debug = true will produce lots of additional output
        /// </summary>
        public bool ShowProcessTracing { get; set; }

     
      

        /// <summary>
        /// database connection string
        /// </summary>
        public string DatabaseConnectionString { get; set; }

        /// <summary>
        /// Discovery Config Settings object
        /// </summary>
        public DiscoveryRunSettings DiscoveryConfigSettings { get; set; }

        /// <summary>
        /// powershell script file and additional params - if applic
        /// </summary>
        public string ScriptFile { get; set; }

        /// <summary>
        /// Process the script file
        /// </summary>
        public void ProcessJob()
        {
            RunScript("script goes here");
        }

        private List<string> JobResults { get; set; }
        public List<string> GetJobResults()
        {
            return JobResults;
        }


        #region framework code
        /// <summary>
        /// Runs the Powershell script file given in ScriptFile.
        /// </summary>
        /// <param name="scriptText">Not used.</param>
        /// <returns>The results of the script.</returns>
        private string RunScript(string scriptText)
        {
            // create Powershell runspace

            Collection<PSObject> PSOutput = new Collection<PSObject>();

            // The runspace is disposed when this block ends; the output is already collected by
            // then.
            using (Runspace runspace = RunspaceFactory.CreateRunspace())
            {
                // open it

                runspace.Open();
                 
             
                Pipeline pipeline = runspace.CreatePipeline();
                // Command(string) takes the whole text as one command name or path, not as script
                // text.
                Command myCommand = new Command(ScriptFile);

                pipeline.Commands.Add(myCommand);
                // Terminating errors throw from Invoke. Non-terminating errors go to the
                // pipeline's error stream and do not appear in PSOutput.
                PSOutput = pipeline.Invoke();
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (PSObject obj in PSOutput)
            {
                // Writes one line per output object, using its ToString text.
                stringBuilder.AppendLine(obj.ToString());
            }
            return stringBuilder.ToString();
        }

        #endregion
    }
}
