using System;
using Brabefen.Cloud.Core.Server.Models;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>Event data for an event notification of data transfer to/from the server/services.</summary>
    public class FileDataTransferEventArgs : EventArgs
    {
        /// <summary>The flag that if set within the event handler, cancels the <see cref="IStorageValetFacade.ContentTransfered"/> and the operation.</summary>
        public bool Cancel { get; set; }

        /// <summary>The amount of bytes transferred within this event batch</summary>
        public long CurrentBytes { get; set; }

        /// <summary>The total amount of bytes transferred within this operation including the <see cref="CurrentBytes"/></summary>
        public long TotalBytes { get; set; }

        /// <summary>The percentage complete of the <see cref="TotalBytes"/></summary>
        public int PercentageProgress { get; set; }

        /// <summary>The overall bytes per second since the operation began</summary>
        public long TransferRateTotal { get; set; }

        /// <summary>The instant bytes per second for the operation began</summary>
        public long TransferRateCurrent { get; set; }

        /// <summary>The total amount of time that this operation has been streaming.</summary>
        public TimeSpan OpenTransferTime { get; set; }

        /// <summary>The resource associated with the content transfer</summary>
        public CloudFile FileSystemEntry { get; set; }

        /// <summary>Allows the event consumer to specify a state object that is added to the notification</summary>
        public Object CustomContext { get; set; }

        /// <summary>Default contructor that sets cancel to false</summary>
        public FileDataTransferEventArgs()
        {
            Cancel = false;
        }

        /// <summary>
        /// Copies the progress values but always resets Cancel, so a cancel set on the source does
        /// not carry over; FileSystemEntry and CustomContext are shared references, not copies.
        /// </summary>
        public object Clone()
        {
            return new FileDataTransferEventArgs
            {
                CurrentBytes = this.CurrentBytes,
                CustomContext = this.CustomContext,
                FileSystemEntry = this.FileSystemEntry,
                OpenTransferTime = this.OpenTransferTime,
                PercentageProgress = this.PercentageProgress,
                TotalBytes = this.TotalBytes,
                TransferRateCurrent = this.TransferRateCurrent,
                TransferRateTotal = this.TransferRateTotal,
                Cancel = false
            };
        }
    }
}
