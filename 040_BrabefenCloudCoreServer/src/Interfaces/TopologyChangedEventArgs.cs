/*
 * Same shape as the setting event but names a role; RoleName is fixed once constructed.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class TopologyChangedEventArgs : EventArgs
    {
        private string _name = string.Empty;

        public string RoleName { get { return _name; } }

        public TopologyChangedEventArgs(string name)
        {
            _name = name;
        }
    }
}
