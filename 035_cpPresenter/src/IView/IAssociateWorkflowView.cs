/*
 * A view implements this so a presenter can initialize, reset or fill its controls from
 * AssociateWorkflowData and validate them. It can also mark the source invalid or set its label,
 * show workflow associations keyed by Guid, and set three list-filter flags.
 */
using Belvovan.CommonCore;
using cpPresenter.Presenter;
using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    public interface IAssociateWorkflowView : xcIView
    {
        void SetStatus(string message);
        void InitControls();
        void ResetControls();
        void SetControls(AssociateWorkflowData data);
        bool Validate();
        void SetInvalidSource();
        void SetSourceLabel();
        void SetWorkflowsAssocs(Dictionary<Guid, WorkflowAssociationIdentity> wfaDict);
        void ShowListFilters(bool showCTOnly, bool showAll, bool showRemoveOnly);
    }
}
