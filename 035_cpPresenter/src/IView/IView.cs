using System;
using Belvovan.CommonCore;

namespace cpPresenter.IView
{
    /// <summary>
    /// Base view contract following the Web Forms page life cycle. Init is raised before Load.
    /// Presenters check IsPostBack to skip first-load work and IsValid before acting on input.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Occurs when the view starts initialization.
        /// </summary>
        event EventHandler Init;

        /// <summary>
        /// Occurs when the view is loaded.
        /// </summary>
        event EventHandler Load;

        /// <summary>
        /// Gets if the page is post back.
        /// </summary>
        bool IsPostBack { get; }

        /// <summary>
        /// Bind the data from persistence objects to the view objects.
        /// </summary>
        void DataBind();

        /// <summary>
        /// Gets if the page is valid or not.
        /// </summary>
        bool IsValid { get; }
    }
}
