/*
 * Static holder for a single window: App assigns UpdaterWindow and calls Show. Close closes the
 * window and disposes it if it implements IDisposable. Both methods do nothing while no window is
 * assigned.
 */
using System;
using System.Windows;

namespace UpdateInstallerUI
{
    public static class Updater
    {
        #region Fields
        private static Window mUpdater;
        #endregion

        #region Properties
        public static Window UpdaterWindow
        {
            get { return mUpdater; }
            set { mUpdater = value; }
        }
        #endregion

        #region Methods
        public static void Show()
        {
            if (mUpdater != null)
            {
                mUpdater.Show();
            }
        }

        public static void Close()
        {
            if (mUpdater != null)
            {
                mUpdater.Close();
                // The field keeps its reference after closing, so a later Close call acts on the
                // same window again.
                if (mUpdater is IDisposable)
                {
                    (mUpdater as IDisposable).Dispose();
                }
            }
        }
        #endregion
    }
}
