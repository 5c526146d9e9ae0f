/*
 * Holds the current status text and progress percent as dependency properties on one shared
 * instance, so WPF bindings can show them. Each Receive method sets one value and then calls
 * DispatcherHelper.DoEvents before returning.
 */
using System.Windows;

namespace UpdateInstallerUI
{
    public class MessageListener : DependencyObject
    {
        #region Fields

        /// <summary>
        /// Created on first access without locking; as a DependencyObject it belongs to the thread
        /// that creates it, so later calls must come from that thread.
        /// </summary>
        private static MessageListener mInstance;
        #endregion

        #region Constructors
        private MessageListener()
        {
        }
        #endregion

        #region Properties

        public static MessageListener Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new MessageListener();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Registered under the name "Message", which bindings must use; the default is null until
        /// the first status arrives.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
          DependencyProperty.Register("Message", typeof(string), typeof(MessageListener),
          new UIPropertyMetadata(null));

        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// Registered as "UpdateProgress" with a default of 0; callers pass values from 0 to 100.
        /// </summary>
        public static readonly DependencyProperty UpdateProgressProperty =
            DependencyProperty.Register("UpdateProgress", typeof(int), typeof(MessageListener),
            new UIPropertyMetadata(0));

        public int UpdateProgress
        {
            get
            {
                return (int)GetValue(UpdateProgressProperty);
            }
            set
            {
                SetValue(UpdateProgressProperty, value);
            }
        }
        #endregion

        #region Methods

        public void ReceiveMessage(string message)
        {
            Message = message;
            DispatcherHelper.DoEvents();
        }

        public void ReceiveUpdateProgress(int updateProgress)
        {
            UpdateProgress = updateProgress;
            DispatcherHelper.DoEvents();
        }

        #endregion
    }
}
