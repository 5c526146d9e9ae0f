namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// This interface describes the role that will be called by our base 
    /// worker role to launch into the specific body of code that will 
    /// implement the worker role.
    /// </summary>
    public interface IWorkerEntryPoint
    {
        /// <summary>
        /// OnStart returns false to stop the role from running.
        /// </summary>
        bool  OnStart();
        void  OnStop();
        /// <summary>
        /// Main body of the worker.
        /// </summary>
        void  Run();
    }
}
