/*
 * Builds an xcSensitiveActivityCtrl by pairing the given view with a newly created
 * SensitiveActivityOperation.
 */
using cpPresenter.IView;
using Belvovan.Core.Logic.SensitiveActivity;

namespace cpPresenter.Presenter
{
    public class FactoryController
    {
        public static xcSensitiveActivityCtrl CreateSensitiveActivityController(ISensitiveActivityView sensitiveActivityView)
        {
            // Each call creates its own operation instance rather than reusing one.
            ISensitiveActivityOperation sensitiveActivity = new SensitiveActivityOperation();
            return new xcSensitiveActivityCtrl(sensitiveActivityView, sensitiveActivity);
        }
    }
}
