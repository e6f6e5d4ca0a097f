/*
 * Runs a scanner calibration in a WPF window and reacts to the scanner's notifications. Once the
 * native handle exists, the window registers the SCANMANGERX message and hands its handle to the
 * scan object as secondary caller; notifications then arrive through WndProc, with the kind in
 * wParam and a status or result code in lParam. The Calibrate button starts CalibrateScanner on a
 * background worker; status messages toggle the button, and the calibrate-finished message shows
 * the result text and closes the window on ALL_FINISHED. Closing is refused while the worker runs,
 * and on close the scan object gets a zero handle.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WSBScan;
using WSBSystem;
using WSBUtility;

namespace WSAScanWzd
{
    public partial class WSCalibrateWZD : Window
    {
        /// <summary>
        /// Power broadcast message id, which WndProc lets pass without acting on it.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;

        private readonly BackgroundWorker calibrateWorker;
        /// <summary>
        /// Id returned by RegisterWindowMessage; it stays 0 until OnSourceInitialized runs.
        /// </summary>
        private int m_nRegMsg = 0;
        /// <summary>
        /// Native handle of this window, zero until OnSourceInitialized; the Activated handler uses
        /// it to tell whether the window is ready.
        /// </summary>
        private IntPtr m_hWnd = IntPtr.Zero;
        private MLG_WSASCAN m_Mlg = new MLG_WSASCAN();
        private string LOGNAME = "WSCalibrateWZD";

        public WSCalibrateWZD()
        {
            InitializeComponent();
            
            Activated += WSCalibrateWZD_Activated;
            // Initialize Worker
            calibrateWorker = new BackgroundWorker();
            calibrateWorker.DoWork += CalibrateWorker_DoWork;
            calibrateWorker.RunWorkerCompleted += CalibrateWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Re-asserts capture with the scan object each time the window is activated, but only once
        /// the handle has been obtained.
        /// </summary>
        private void WSCalibrateWZD_Activated(object sender, EventArgs e)
        {
            if (m_hWnd != IntPtr.Zero)
                WScan.SetCapture();
        }

        /// <summary>
        /// Runs once the native window exists, the earliest point a handle can be read; the hook is
        /// added first so WndProc sees messages sent after SetSecondardCaller.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);

            WindowInteropHelper helper = new WindowInteropHelper(this);
            m_hWnd = helper.Handle;
            
            m_nRegMsg = Win32.RegisterWindowMessage("SCANMANGERX");

            WScan.SetSecondardCaller(m_hWnd);
        }

        public MLG_WSASCAN Text
        {
            get
            {
                return m_Mlg;
            }
        }

        /// <summary>
        /// Unlike the MLG indexer, this turns literal backslash-r-backslash-n sequences in the
        /// table text into real line breaks and does not fall back to the key; with no system
        /// instance it returns an empty string.
        /// </summary>
        public string GetString(MLG_WSASCAN.strID sID)
        {
            if (WSSystem.GetSystem() != null)
            {
                string strValue = WSSystem.GetSystem().GetUIString("WSASCAN.MLG", (int)sID);
                WSBUtility.WSUtility.ReplaceString("\\r\\n", "\r\n", ref strValue);
                return strValue;
            }
            return "";
        }

        private WSSystem GetSystem()
        {
            return WSSystem.GetSystem();
        }

        /// <summary>
        /// Fetched anew on each access rather than stored, so it reflects the system's current scan
        /// object; it assumes the system exists.
        /// </summary>
        private WSScan WScan
        {
            get
            {
                return WSSystem.GetSystem().GetScan();
            }
        }

        /// <summary>
        /// Picks the tip text by exact machine name; names not listed, including Office A8 Scanner,
        /// get the A8 office tip. Only Ultra A8 Scanner PP swaps in the image without text, and
        /// every other device keeps the default image.
        /// </summary>
        public void ChangeScannerImg()
        {
            string deviceName = WScan.GetMachineName();
            Uri imgUri = new Uri("pack://application:,,,/WSAScanWzd;component/Images/校正圖示-橫.png", UriKind.RelativeOrAbsolute);
            switch (deviceName)
            {
                case "Ultra A8 Scanner PP":
                    imgUri = new Uri("pack://application:,,,/WSAScanWzd;component/Images/校正圖示-橫(無字).png", UriKind.RelativeOrAbsolute);
                    lbTip.Text = GetString(MLG_WSASCAN.strID.ID_CALIBRATE_TIP_A8ULTRA2);
                    break;
                case "WorldocScan A4P Scanner":
                    lbTip.Text = GetString(MLG_WSASCAN.strID.ID_CALIBRATE_TIP_A4PP);
                    break;
                case "Color A6 Scanner":
                    lbTip.Text = GetString(MLG_WSASCAN.strID.ID_CALIBRATE_TIP_A6COLOR);
                    break;
                case "Office A8 Scanner":
                default:
                    lbTip.Text = GetString(MLG_WSASCAN.strID.ID_CALIBRATE_TIP_A8OFFICE);
                    break;
            }
            if (imgUri != null)
                imgCalibrate.Source = BitmapFrame.Create(imgUri);
        }

        private bool IsScanExist()
        {
            if (GetSystem() != null && GetSystem().GetScan() != null) return true;
            return false;
        }

        /// <summary>
        /// handled is never set, so every message, including the registered one, still reaches the
        /// window's normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST)
            {
                return IntPtr.Zero;
            }

            if (msg == m_nRegMsg)
            {
                WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "WndProc[m_nRegMsg]...");

                // wParam carries the notification kind and lParam a status or result code, each
                // cast to the scan object's enum.
                WSScan.SCAN_MSG scanMsg = (WSScan.SCAN_MSG)wParam.ToInt32();
                WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "wParam : " + scanMsg);

                switch (scanMsg)
                {
                    case WSScan.SCAN_MSG.SCAN_MSG_STATUS:
                        WSScan.SCAN_STATUS scanStatus = (WSScan.SCAN_STATUS)lParam.ToInt32();
                        WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "lParam : " + scanStatus);

                        switch (scanStatus)
                        {
                            case WSScan.SCAN_STATUS.SCAN_STATUS_LOAD_PAPER:
                            case WSScan.SCAN_STATUS.SCAN_STATUS_DEVICE_READY:
                                {
                                    // Ready and paper-loaded statuses re-enable the button only
                                    // when no calibration is running, so a status posted
                                    // mid-calibration cannot allow a second start.
                                    if (!calibrateWorker.IsBusy)
                                        this.btnCalibrate.IsEnabled = true;
                                }
                                break;
                            case WSScan.SCAN_STATUS.SCAN_STATUS_IN_CALIBRATION:
                                {
                                    this.btnCalibrate.IsEnabled = false;
                                }
                                break;
                            case WSScan.SCAN_STATUS.SCAN_STATUS_SCAN_CARD_DETECTED:
                                {
                                    //SCanner不同時,更換Calibrat掃描的圖示
                                    ChangeScannerImg();
                                }
                                break;
                            case WSScan.SCAN_STATUS.SCAN_STATUS_NO_PAPER:
                                {
                                    btnCalibrate.IsEnabled = false;
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    case WSScan.SCAN_MSG.SCAN_MSG_SCANRESULT: //   掃描完畢
                        WSScan.XSCAN_RTN_VALUE scanResult = (WSScan.XSCAN_RTN_VALUE)((int)lParam);
                        WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "lParam : " + scanResult);
                        break;
                    case WSScan.SCAN_MSG.SCAN_MSG_CALIBRATE: //  校正 完畢
                        {
                            WSScan.XCALIBRATE_RTN_VALUE calibrateResult = (WSScan.XCALIBRATE_RTN_VALUE)((int)lParam);
                            WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "lParam : " + calibrateResult);
                            // The result text is shown on success and on failure alike; only
                            // ALL_FINISHED closes the window, and other results leave it open for
                            // another try.
                            WSSystem.GetSystem().ShowMessageBox(GetString(XScanUtility.GetCalibrateErr(calibrateResult)), MessageBoxButton.OK, this, MessageBoxImage.None, null, null, false);
                            if (calibrateResult == WSScan.XCALIBRATE_RTN_VALUE.ALL_FINISHED)
                            {
                                // 校正成功
                                Close();
                            }
                        }
                        break;
                    case WSScan.SCAN_MSG.SCAN_MSG_SCANINFO: //  掃描圖檔完成
                        break;
                    case WSScan.SCAN_MSG.SCAN_MSG_ALMOSTFULL: //   快將滿了
                        break;
                }

                WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "WndProc[m_nRegMsg]...done");
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads the handle again and passes it to the scan object, repeating that step of
        /// OnSourceInitialized without re-adding the hook or registering the message again.
        /// </summary>
        public void SetCaptureAfterResume()
        {
            WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "SetCaptureAfterResume...");

            WindowInteropHelper helper = new WindowInteropHelper(this);
            m_hWnd = helper.Handle;

            WScan.SetSecondardCaller(m_hWnd);
            WSSystem.GetSystem().WriteLog(LOGNAME, LOG_LEVEL.TEST, "SetCaptureAfterResume... done");
        }

        /// <summary>
        /// Passes the handle to the scan object once more and sets the button from whether paper is
        /// present at load time.
        /// </summary>
        private void MainWnd_Loaded(object sender, RoutedEventArgs e)
        {
            WScan.SetSecondardCaller(m_hWnd);

            if (WScan.IsPaperOn())
                btnCalibrate.IsEnabled = true;
            else
               btnCalibrate.IsEnabled = false;
            ChangeScannerImg();
        }

        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button before starting keeps a second click from calling
            // RunWorkerAsync while the worker is busy, which would throw.
            btnCalibrate.IsEnabled = false;
            progressBar.Visibility = Visibility.Visible;
            calibrateWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Runs on the UI thread after CalibrateScanner returns and re-enables the button whatever
        /// the outcome; the result box itself is shown from WndProc.
        /// </summary>
        private void CalibrateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Visibility = Visibility.Hidden;
            btnCalibrate.IsEnabled = true;
        }

        /// <summary>
        /// Runs off the UI thread, so it calls only the scan object and touches no controls.
        /// </summary>
        private void CalibrateWorker_DoWork(object sender, DoWorkEventArgs e)
        {            
            WScan.CalibrateScanner();
        }

        private void MainWnd_Closed(object sender, EventArgs e)
        {
            // Hands the scan object a zero handle in place of this window's, because the window no
            // longer exists to receive its messages.
            WSSystem.GetSystem().GetScan().SetSecondardCaller(IntPtr.Zero);
        }

        void WSCalibrateWZD_OnClosing(object sender, CancelEventArgs e)
        {
            // Refuses to close while the worker is busy; closing is allowed again once the worker
            // finishes.
            if (calibrateWorker?.IsBusy == true) e.Cancel = true;
        }
    }
}
