/*
 * Adapts an Alerts.Alert from the web-service layer to the alert interface, pairing it with a user
 * id given by the caller. The Guid is parsed once in the constructor, while Title is read from the
 * wrapped alert on each access.
 */
using System;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.CPObjects.Web_Services
{
    class CPAlertWS : IxcCPAlert
    {
        Belvovan.SPAccessCore.Alerts.Alert alert;
        private Guid id;
        private int userId;

        public CPAlertWS(Belvovan.SPAccessCore.Alerts.Alert alert
            , int userId)
        {
            this.alert = alert;
            // Parses the alert's string Id here, so an Id that is not in a Guid format throws
            // FormatException when the wrapper is built, not later when it is read.
            id = new Guid(alert.Id);
            this.userId = userId;
        }

        #region IxcCPAlert Members

        public Guid ID
        {
            get { return id; }
        }

        public int UserId
        {
            get { return userId; }
        }

        public IxcCPListItem Item
        {
            get { throw new NotImplementedException(); }
        }

        public string Title
        {
            get { return alert.Title; }
        }

        public Guid ListID
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
