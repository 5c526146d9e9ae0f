// Stand-in for Runspace.CreatePipeline() (Windows PowerShell SDK), as an extension of the runspace.
namespace System.Management.Automation.Runspaces
{
    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            return new Pipeline(runspace);
        }
    }
}
