/*
 * A view implements this so a presenter can show status and fill the permission and security-group
 * choices. It can also initialize, reset or fill its controls from AAUser2CPData and run
 * validation.
 */
using System.Collections.Generic;
using cpPresenter.Presenter;
using galsaRio.Logic;

namespace cpPresenter.IView
{
    public interface IAutoAddUsersToCPView : Belvovan.CommonCore.xcIView
    {
        void SetStatus(string message);
        void SetPermissions(Dictionary<string, string> perms);
        void SetCPSecurityGroups(List<string> groups);
        void InitControls();
        void ResetControls();
        void SetControls(AAUser2CPData data);
        bool Validate();
    }
}
