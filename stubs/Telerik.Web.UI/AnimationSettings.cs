// Stand-in for Telerik.Web.UI.AnimationSettings (Telerik UI for ASP.NET AJAX): the expand or collapse animation of a tree or menu.

namespace Telerik.Web.UI
{
    public class AnimationSettings
    {
        public int Duration { get; set; }
        public AnimationType Type { get; set; }
    }
}
