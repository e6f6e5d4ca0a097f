/*
 * Imports the images waiting on an offline scanner as cards, through a WPF wizard window. On load,
 * a BackgroundWorker initializes the offline scan module and counts unread images. Its completion
 * handler either reports a problem and closes, or shows the count and the Recog button. Recog
 * starts a second worker whose LoadImages callback submits each image for recognition and waits
 * until the card-inserted event marks it done. That event advances a progress bar on the UI
 * thread, and the last card or a cancel finishes the import and closes. The global flags
 * IsOfflineRecoging and IsCancelOfflineRecoging coordinate these threads, and closing the window
 * sets the cancel flag.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Threading;

using WSBSystem;
using WSBUtility;
using WSBScan;
using WSBKernel;

namespace WSAScanWzd {
    public partial class WSOfflineScanWzd : Window {
        /// <summary>
        /// True from the Recog click until the import finishes; while it is set, MainWnd_Closing
        /// refuses to close the window.
        /// </summary>
        Boolean m_bIsRecoging = false;
        public delegate void EventUpdateUI(Object sender, EventArgs e);

        UInt64 lRegID = 0;
        Int64 m_lImageCount = 0;

        MLG_WSASCAN m_Mlg = new MLG_WSASCAN();

        private BackgroundWorker bkGetImageCount;
        private BackgroundWorker bkLoadImage;

        /// <summary>
        /// Outcome of the initial scanner check, which backgroundWorker_RunWorkerCompleted maps to
        /// a message and close, or to the ready state.
        /// </summary>
        enum OFF_CHECK_STATUS {
            OCS_NO_IMAGE =  0,
            OCS_NO_CONNECT = 1,
            OCS_OTHER = 2,
            OCS_SUCCESS = 3,
        };
        /// <summary>
        /// Written by LoadScannerContent on the worker thread and read only in the completion
        /// handler, which BackgroundWorker raises after DoWork returns.
        /// </summary>
        OFF_CHECK_STATUS m_eLoadRtn;

        /// <summary>
        /// True while the image-count worker runs; a close request during that time becomes a
        /// cancel flag instead of a close.
        /// </summary>
        private bool m_bLoading = false;

        public event System.EventHandler OnCloseWindow = null;
        public event EventUpdateUI OnUpdateUI = null;

        /// <summary>
        /// Static because the static CopyImageCallBack is the method that resets it;
        /// MainWindow_OnUpdateUI reads it.
        /// </summary>
        private static bool m_bCancelbyLimit = false;

        public WSOfflineScanWzd() {
            InitializeComponent();
        }

        private WSSystem GetSystem() {
            return WSSystem.GetSystem();
        }

        private OfflineScan GetOffScan() {
            return GetSystem().GetOffScan();
        }

        public MLG_WSASCAN Text {
            get {
                return m_Mlg;
            }
        }

        /// <summary>
        /// Returns an empty string when no system instance exists, instead of failing on a null
        /// system.
        /// </summary>
        public String GetString(MLG_WSASCAN.strID sID) {
            if (WSSystem.GetSystem() != null) {
                return WSSystem.GetSystem().GetUIString("WSASCAN.MLG", (int)sID);
            }
            else {
                return "";
            }
        }
        /// <summary>
        /// 初始化數據
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            OnCloseWindow += new System.EventHandler(this.CloseWindow);

            #region add bkGetImageCount
            bkGetImageCount = new System.ComponentModel.BackgroundWorker();
            bkGetImageCount.WorkerReportsProgress = true;
            bkGetImageCount.WorkerSupportsCancellation = true;
            bkGetImageCount.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
            bkGetImageCount.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            bkGetImageCount.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            #endregion

            InitSetting();

            // RunWorkerAsync returns at once, so the scanner is probed on a pool thread while the
            // window stays responsive; the result arrives in backgroundWorker_RunWorkerCompleted.
            bkGetImageCount.RunWorkerAsync(this);

            // Each card-inserted event marks one submitted image as done with recognition;
            // Window_Closed removes this subscription.
            WSSystem.GetSystem().GetEvent().OnCardInserted += new WSEvent.EventCard(OnCardInserted);
            this.OnUpdateUI += MainWindow_OnUpdateUI;
        }

        void InitSetting() {
            string strVal = "";
            // A value equal to the text of true checks the box, any other non-empty value clears
            // it, and an empty or null value defaults to checked.
            if (strVal != null && strVal.Length > 0) {
                if (strVal == true.ToString()) {
                    cbDeleteImage.IsChecked = true;
                }
                else {
                    cbDeleteImage.IsChecked = false;
                }
            }
            else {
                cbDeleteImage.IsChecked = true;
            }
        }

        void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            // Cleared before probing, so that a close request made during the probe can be seen by
            // the completion handler.
            WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging = false;
            m_bLoading = true;

            BackgroundWorker worker = sender as BackgroundWorker;
            m_eLoadRtn = LoadScannerContent(worker);
        }

        private void CloseWindow(System.Object sender, System.EventArgs e) {

            this.Close();

        }

        void backgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
        }

        void backLoadImage_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
        }

        void backLoadImage_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            // No more cards are queued, so the window may close even when no last card event came.
            m_bIsRecoging = false;
        }

        /// <summary>
        /// Runs on the UI thread. Error outcomes show a message and then close; success shows the
        /// image count and swaps the Close button for Recog.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            switch(m_eLoadRtn) {
            case OFF_CHECK_STATUS.OCS_OTHER:
                this.Close();
                break;
            case OFF_CHECK_STATUS.OCS_NO_IMAGE:
                GetSystem().ShowMessageBox(GetString(MLG_WSASCAN.strID.ID_NO_CARD_IN_SCANNER), MessageBoxButton.OK);
                
                this.Close();
                break;
            case OFF_CHECK_STATUS.OCS_NO_CONNECT:

                GetSystem().ShowMessageBox(GetString(MLG_WSASCAN.strID.ID_SUER_SCANNER_CNT), MessageBoxButton.OK);

                this.Close();
                break;

            case OFF_CHECK_STATUS.OCS_SUCCESS:

                tbCardCount.Text = m_lImageCount.ToString();

                tbCard.Visibility = Visibility.Visible;
                tbMsg.Visibility = Visibility.Collapsed;

                BtnRecog.Visibility = Visibility.Visible;
                BtnClose.Visibility = Visibility.Collapsed;

                this.Visibility = Visibility.Visible;
                break;
            }
            // Loading is cleared before the cancel check, so the Close call below passes
            // MainWnd_Closing instead of being turned into a cancel again.
            m_bLoading = false;
            if (WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging) {
                this.Close();
            }
        }

        /// <summary>
        /// Steps run in a fixed order and stop at the first failure: initialize on the project's
        /// offline scan folder, filter to unread normal-half images of any source and quality,
        /// check the scanner, then count. A zero count gives OCS_NO_IMAGE, and a failure before the
        /// readiness check is logged and gives OCS_OTHER. Every path reports 100 percent progress,
        /// whose handler does nothing.
        /// </summary>
        OFF_CHECK_STATUS LoadScannerContent(BackgroundWorker worker) {
            if (GetOffScan().Initialize(GetSystem().GetCurrProject().GetPath(WCProject.ProjectFolderID.SCAN_OFFLINE))) {
                if (GetOffScan().SetFilterImageConditions(PP_OFFLINE_IMAGE_SOURCE.SOURCE_ALL, PP_OFFLINE_IMAGE_SIZE.SIZE_NORMAL_HALF, PP_OFFLINE_IMAGE_QUALITY.QUALITY_ALL, PP_OFFLINE_IMAGE_READ_HISTORY.UNREAD)) {
                    if (GetOffScan().IsScannerReady()) {
                        m_lImageCount = GetOffScan().GetImageCount();
                        if (m_lImageCount == 0) {
                            worker.ReportProgress(100);
                            return OFF_CHECK_STATUS.OCS_NO_IMAGE;
                        }
                        else {
                            worker.ReportProgress(100);
                            return OFF_CHECK_STATUS.OCS_SUCCESS;
                        }
                    }
                    else {
                        worker.ReportProgress(100);
                        return OFF_CHECK_STATUS.OCS_NO_CONNECT;
                    }
                }
                else {
                    worker.ReportProgress(100);
                    GetSystem().WriteLog("Scan", LOG_LEVEL.CC_LOG_DEBUG, "offline Scanner module Fail");
                    return OFF_CHECK_STATUS.OCS_OTHER;
                }
            }
            else {
                worker.ReportProgress(100);
                GetSystem().WriteLog("Scan", LOG_LEVEL.CC_LOG_DEBUG, "Can't initial offscan moudle");
                return OFF_CHECK_STATUS.OCS_OTHER;
            }
        }

        /// <summary>
        /// Submits one image as a front-only card for automatic recognition and database insertion.
        /// It uses the current project's front charset and the collection's current category and
        /// label.
        /// </summary>
        private static void AddCurrCardToReg(String strFileName) {
            XRecogParam carddata = new XRecogParam();

            carddata.FrontFile = strFileName;
            carddata.BackFile = "";

            carddata.IsAutoRecog = true;
            carddata.IsInsertToDB = true;

            carddata.FrontCharset = WSSystem.GetSystem().GetCurrProject().LangFront;
            carddata.CateID = WSSystem.GetSystem().GetGlobalObj().CardCollection.GetCurrentAddCategoryID();
            carddata.LabelID = WSSystem.GetSystem().GetGlobalObj().CardCollection.GetCurrentLabel();
            carddata.Success = false;
            carddata.RecogID = WSSystem.GetSystem().AutoRecogCardtoDB(carddata, false, true);
        }

        private bool IsDeleteImageAfterImport { get; set; }

        private void BtnRecog_Click(object sender, RoutedEventArgs e) {
            // The answer is stored now but applied only when the import ends, in
            // MainWindow_OnUpdateUI.
            if (GetSystem().ShowMessageBox(GetString(MLG_WSASCAN.strID.ID_SUER_TO_DELETE), MessageBoxButton.YesNo, this) == MessageBoxResult.Yes) {
                IsDeleteImageAfterImport = true;
            }
            else
                IsDeleteImageAfterImport = false;

            if (GetOffScan().IsScannerReady()) {
                m_bIsRecoging = true;
                WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging = false;

                // A new worker is built on each click; the button is disabled below so that a
                // second import cannot be started.
                bkLoadImage = new System.ComponentModel.BackgroundWorker();
                bkLoadImage.WorkerReportsProgress = true;
                bkLoadImage.WorkerSupportsCancellation = true;
                bkLoadImage.DoWork += new System.ComponentModel.DoWorkEventHandler(bkLoadImage_DoWork);
                bkLoadImage.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backLoadImage_ProgressChanged);
                bkLoadImage.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backLoadImage_RunWorkerCompleted);

                bkLoadImage.RunWorkerAsync(this);

                BtnRecog.IsEnabled = false;
            }
            else {
                GetSystem().ShowMessageBox(GetString(MLG_WSASCAN.strID.ID_SUER_SCANNER_CNT), MessageBoxButton.OK);
                this.Close();
            }

            // The bar counts finished cards. With 3 images, the third card event raises Value to
            // 3, which equals Maximum and ends the import.
            pgCurr.Maximum = m_lImageCount;
            pgCurr.Minimum = 0;
            pgCurr.Value = 0;
            pgCurr.Visibility = Visibility.Visible;

            BtnRecog.IsEnabled = false;
        }

        private void bkLoadImage_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            if (GetOffScan().IsScannerReady()) {
                // LoadImages calls this callback from the worker thread, so the waiting inside the
                // callback does not block the UI.
                OfflineScan.CallbackDelegate fn = new OfflineScan.CallbackDelegate(CopyImageCallBack);

                GetOffScan().LoadImages(GetSystem().GetCurrProject().GetPath(WCProject.ProjectFolderID.SCAN_OFFLINE), fn);
            }
            else {
            }
        }

        /// <summary>
        /// Runs on the loader's thread. It flags a recognition in progress, submits the file, then
        /// spins until OnCardInserted clears that flag or a cancel is requested. On cancel it sets
        /// bCancel to 1 for the caller. An empty or null file name skips all of this.
        /// </summary>
        public static void CopyImageCallBack(int copiedCount, string strFileName, ref byte bCancel) {
            m_bCancelbyLimit = false;
            if (!string.IsNullOrEmpty(strFileName)) {
                WSSystem.GetSystem().GetGlobalObj().IsOfflineRecoging = true;
                AddCurrCardToReg(strFileName);

                while(WSSystem.GetSystem().GetGlobalObj().IsOfflineRecoging) {
                    if (WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging) {
                        bCancel = 1;
                        break;
                    }
                    bCancel = 0;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread once per finished card, through OnCardInserted. When the count
        /// reaches the maximum, or when the cancel or limit flag is set, it pauses and updates the
        /// loading state. It then deletes the loaded images if the user agreed, uninitializes the
        /// scan module only on cancel, and closes.
        /// </summary>
        private void MainWindow_OnUpdateUI(object sender, EventArgs e) {
            pgCurr.Value++;
            if (pgCurr.Value == pgCurr.Maximum) {
                Thread.Sleep(555);

                GetOffScan().UpdateLoadingStateToCatch();

                if (IsDeleteImageAfterImport) {
                    GetOffScan().DeleteLoadedImages();
                }

                m_bIsRecoging = false;
                if (WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging) {
                    GetOffScan().Uninitialize();
                }

                this.Close();
            }
            else {
                if (WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging) {
                    Thread.Sleep(555);

                    GetOffScan().UpdateLoadingStateToCatch();

                    if (IsDeleteImageAfterImport) {
                        GetOffScan().DeleteLoadedImages();
                    }

                    m_bIsRecoging = false;
                    if (WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging) {
                        GetOffScan().Uninitialize();
                    }
                    this.Close();
                }


                if (m_bCancelbyLimit) {
                    Thread.Sleep(555);

                    GetOffScan().UpdateLoadingStateToCatch();

                    if (IsDeleteImageAfterImport) {
                        GetOffScan().DeleteLoadedImages();
                    }

                    m_bIsRecoging = false;
                    if (WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging) {
                        GetOffScan().Uninitialize();
                    }
                    this.Close();
                }
            }
        }

        void OnCardInserted(Object sender, CardEventArgs e) {
            WSSystem.GetSystem().GetGlobalObj().IsOfflineRecoging = false;
            // Invoke is synchronous, so the event's thread waits until the progress update on the
            // UI thread is done. Clearing the flag first releases the spin loop in
            // CopyImageCallBack.
            this.Dispatcher.Invoke(OnUpdateUI, new object[] { this, null });
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            BtnClose.IsEnabled = false;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e) {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method, so this detaches the handler added in Window_Loaded.
            WSSystem.GetSystem().GetEvent().OnCardInserted -= new WSEvent.EventCard(OnCardInserted);
        }

        /// <summary>
        /// During the probe, closing only sets the cancel flag, and the probe's completion handler
        /// then closes the window. During an import, the close is refused, but the cancel flag is
        /// still set below, which breaks the wait loop in CopyImageCallBack. Otherwise the scan
        /// module is uninitialized, and the client views and category counts are refreshed.
        /// </summary>
        private void MainWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (m_bLoading) {
                WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging = true;
                e.Cancel = true;
            }
            else {
                if (m_bIsRecoging) {
                    e.Cancel = true;
                }
                else
                    GetOffScan().Uninitialize();

                WSSystem.GetSystem().GetGlobalObj().IsCancelOfflineRecoging = true;
                GetSystem().GetEvent().NotifyClientViewUpdateUI();
                // Update category info. when complete..
                GetSystem().GetEvent().NotifyUpdateAllCategoryNumber(this, null);
            }
        }
    }
}
