using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    /// <summary>
    /// The view of the selection control; its presenter reads only what xcIView gives.
    /// </summary>
    public interface ISelectionView : xcIView
    {
    }
}
