// Stand-in for the host's UI library (WSABaseUI): the progress bar that the scan windows show.
// It is not the host's control; it mirrors its progress on the window's taskbar button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;

namespace WSABaseUI
{
    public class XProgressBarEx : ProgressBar
    {
        public enum ShowMode
        {
            PERCENT,
        }

        private bool showInTaskBar;

        public ShowMode LabelShowMode { get; set; }

        /// <summary>
        /// While true, the window holding the bar shows the same progress on its taskbar button.
        /// </summary>
        public bool ShowInTaskBar
        {
            get { return showInTaskBar; }
            set
            {
                showInTaskBar = value;
                UpdateTaskbarProgress();
            }
        }

        public void ForceHideTaskbarProgress()
        {
            Window window = Window.GetWindow(this);
            if (window != null && window.TaskbarItemInfo != null)
                window.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            UpdateTaskbarProgress();
        }

        private void UpdateTaskbarProgress()
        {
            Window window = Window.GetWindow(this);
            if (!showInTaskBar || window == null)
                return;
            if (window.TaskbarItemInfo == null)
                window.TaskbarItemInfo = new TaskbarItemInfo();
            window.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            window.TaskbarItemInfo.ProgressValue = Maximum > 0 ? Value / Maximum : 0;
        }
    }
}
