using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    /// <summary>
    /// The view of the main console page; its presenter reads only what xcIView gives.
    /// </summary>
    public interface IMainView : xcIView
    {
    }
}
