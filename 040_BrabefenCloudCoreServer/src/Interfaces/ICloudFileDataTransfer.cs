/*
 * Moves file content between a caller's stream and the cloud in a chosen TransferDirection, with
 * optional progress callbacks carrying a caller context, or returns raw download and upload
 * streams.
 */
using System.IO;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface ICloudFileDataTransfer
    {
        void Transfer(Stream targetDataStream, TransferDirection direction);

        void Transfer(Stream targetDataStream, TransferDirection direction, FileOperationProgressChanged progressCallback,
            object progressContext);

        void TransferAsyncProgress(Stream targetDataStream, TransferDirection direction,
            FileOperationProgressChanged progressCallback, object progressContext);

        Stream GetDownloadStream();

        /// <summary>
        /// The upload size is supplied before any stream is handed back.
        /// </summary>
        Stream GetUploadStream(long uploadSize);
    }
}
