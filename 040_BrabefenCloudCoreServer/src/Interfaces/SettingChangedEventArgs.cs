/*
 * Carries a changed setting's name, read-only after construction; a null name passed in replaces
 * the empty default.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    using System;
    public class SettingChangedEventArgs : EventArgs
    {
        private string _name = string.Empty;

        public string SettingName { get { return _name; } }

        public SettingChangedEventArgs(string name)
        {
            _name = name;
        }
    }
}
