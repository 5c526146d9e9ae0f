using System;


namespace Brabefen.Cloud.Core.Interfaces
{
  /// <summary>
  /// Cloud service requested we retry, but did not specify an amount of time.
  /// </summary>
  public class RetryCompensationException : OperationCanceledException
  {
    /// <summary>
    /// This type derives from OperationCanceledException, so handlers that catch cancellation also
    /// catch it.
    /// </summary>
    public RetryCompensationException ()
    {
    }

    public RetryCompensationException (string message) : base (message)
    {
    }

    public RetryCompensationException (string message, Exception innerException) : base (message, innerException)
    {
    }
  }
}
