/*
 * Signature for handlers that report the progress of a file data transfer.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public delegate void FileOperationProgressChanged(object sender, FileDataTransferEventArgs e);
}
