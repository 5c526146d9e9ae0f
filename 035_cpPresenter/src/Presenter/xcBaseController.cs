/*
 * Base for presenter controllers: it holds a required view, passes the view's property dictionary,
 * session id, alert messages and error-selection flag through to subclasses, and can carry the
 * master actions controller.
 */
using System;
using System.Collections.Generic;

using galsaRio.Logic;

using Belvovan.CommonCore;
using cpPresenter.IView;

namespace cpPresenter.Presenter
{
    /// <summary>
    /// Base controller class for view classes.
    /// </summary>
    public class xcBaseController
    {
        xcIView view;
        /// <summary>
        /// State stored by controllers lives in the view's dictionary, so it lasts as long as the
        /// view keeps that dictionary and not as long as the controller.
        /// </summary>
        protected PropertyDict Properties
        {
            get
            {
                return view.Properties;
            }
        }

        protected string SessionId
        {
            get
            {
                return view.SessionId;
            }
        }

        protected List<string> AlertMsgs
        {
            get
            {
                return view.AlertMsgs;
            }
        }

        protected bool ShowSelectionOnError
        {
            get
            {
                return view.ShowSelectionOnError;
            }
            set
            {
                view.ShowSelectionOnError = value;
            }
        }
    
        /// <summary>
        /// Left null when the single-argument constructor is used; only controllers built with a
        /// master can use it.
        /// </summary>
        public xcAdminActionsCtrlr MasterCtrlr;

        public xcBaseController(xcIView aview)
        {
            // Require view to always have a value
            if (aview == null)
            {
                throw new ArgumentNullException("Initializing Controller: view may not be null");
            }
            view = aview;
        }

        public xcBaseController(xcIView aview, xcAdminActionsCtrlr aMasterCtrlr)
        {
            // Require view to always have a value
            if (aview == null)
            {
                throw new ArgumentNullException("Initializing Controller: view may not be null");
            }
            view = aview;
            MasterCtrlr = aMasterCtrlr;
        }
    }
}
