/*
 * Saves the current item event-firing flag and turns firing off on creation, then restores the
 * saved flag on Dispose, so a using block can wrap updates.
 */
using System;
using Microsoft.SharePoint;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public class DisabledItemEventsScope : SPItemEventReceiver, IDisposable
    {
        private readonly bool oldValue;

        public DisabledItemEventsScope()
        {
            oldValue = EventFiringEnabled;
            EventFiringEnabled = false;
        }

        public void Dispose()
        {
            EventFiringEnabled = oldValue;
        }
    }
}
