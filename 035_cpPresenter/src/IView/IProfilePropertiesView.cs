/*
 * The view raises LoadProfileProperties, receives the profile properties keyed by name, and
 * exposes its selected tree nodes.
 */
using galsaRio.Logic;
using Belvovan.CommonCore;
using System;
using System.Collections.Generic;

namespace cpPresenter.IView
{
    public interface IProfilePropertiesView : xcIView
    {
        event EventHandler LoadProfileProperties;
        Dictionary<string, UserProfileProperty> ProfileProperties { set; }
        List<PTTreeNode> Selection { get; }
    }
}
