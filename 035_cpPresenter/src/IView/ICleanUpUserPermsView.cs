/*
 * A view implements this so a presenter can run a permission cleanup. It covers status reporting
 * with optional elapsed time, control setup, parameter validation and collecting cleanup data,
 * each returning a bool. It also receives the permission DataTable with a cancellation flag,
 * finalizes the cleanup, and supplies a root type and guid as strings.
 */
using System;
using System.Data;
using cpPresenter.Presenter;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    public interface ICleanupUserPermsView : Belvovan.CommonCore.xcIView
    {
        void SetStatus(string message);
        void SetStatus(string status, TimeSpan timeelapsed);
        void InitializeControls();
        bool SetCleanUpPermsData();
        bool ValidateParameters();
        void FinalizePermissionTableProcess(DataTable dt, bool bCancelled);
        void FinalizePermissionCleanUpprocess(bool showResults, string status);
        string GetRootType();
        string GetGuid();
    }
}
