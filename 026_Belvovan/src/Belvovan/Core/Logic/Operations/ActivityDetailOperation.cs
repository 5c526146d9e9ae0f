namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Only the constructor is defined, so all behavior comes from OperationBase.
    /// </summary>
    public class ActivityDetailOperation : OperationBase
    {
        /// <summary>
        /// Operation to collect detailed info by site activity reporting
        /// </summary>
        public ActivityDetailOperation()
        {
        }
    }
}
