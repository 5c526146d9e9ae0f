/*
 * Turns off event firing for as long as an instance lives and restores the earlier setting in
 * Dispose, so a using block around item updates suppresses item event receivers.
 */
using System;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml.XPath;

namespace CPCACommon
{
    public class DisabledItemEventsScope : SPItemEventReceiver, IDisposable
    {
        private readonly bool oldValue;

        public DisabledItemEventsScope()
        {
            oldValue = base.EventFiringEnabled;
            base.EventFiringEnabled = false;
        }

        public void Dispose()
        {
            base.EventFiringEnabled = oldValue;
        }
    }
}
