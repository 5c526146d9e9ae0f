using System;
using System.Collections.ObjectModel;
using selraDex.SLClient;

namespace selraDex.Model
{
    /// <summary>
    /// An entry of the action menu built from the server's menus: a top level, a group or an
    /// action with its icon.
    /// </summary>
    public class MenuItem
    {
        public string Text { get; set; }

        public string Code { get; set; }

        public ObservableCollection<MenuItem> SubItems { get; set; }

        public PTAction action { get; set; }

        public bool IsSeparator { get; set; }

        public Uri IconUrl { get; set; }
    }
}
