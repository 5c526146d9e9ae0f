using System;
using System.Collections.Generic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Contract for the tree inside the taxonomy picker. ExpandNode is raised so child nodes are
    /// loaded when a node is expanded. NodeElements can only be set, and BindDataTree must be
    /// called after setting it before the tree shows the new nodes. GetClientId gives the rendered
    /// client identifier for use from client script.
    /// </summary>
    public interface ITaxonomyTreeView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Event of Taxonomy Tree View Expand Node for loading the child nodes correctly.
        /// </summary>
        event EventHandler<galsaRio.Logic.xcNodeExpandeInfo> ExpandNode;

        /// <summary>
        /// Get or set the List that represent the Node Elements in the Site Tree TreeView.
        /// </summary>
        List<galsaRio.Logic.xcNodeElement> NodeElements { set; }

        /// <summary>
        /// Get the client ID.
        /// </summary>
        /// <returns>WebControl Tree View ClientID property.</returns>
        string GetClientId();

        /// <summary>
        /// Bind the Data to the Tree.
        /// </summary>
        void BindDataTree();
    }
}
