// Stand-in for the host program's scanner library (namespace WSBScan). The scanner is a device
// and is not rebuilt: WSScan answers from settable properties and posts the calibration result
// to the registered window; OfflineScan uses a folder for the scanner's own image memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WSBSystem;
using WSBUtility;

namespace WSBScan
{
    public enum PP_OFFLINE_IMAGE_SOURCE
    {
        SOURCE_ALL,
    }

    public enum PP_OFFLINE_IMAGE_SIZE
    {
        SIZE_NORMAL_HALF,
    }

    public enum PP_OFFLINE_IMAGE_QUALITY
    {
        QUALITY_ALL,
    }

    public enum PP_OFFLINE_IMAGE_READ_HISTORY
    {
        UNREAD,
    }

    public class WSScan
    {
        public enum SCAN_MSG
        {
            SCAN_MSG_STATUS,
            SCAN_MSG_SCANRESULT,
            SCAN_MSG_CALIBRATE,
            SCAN_MSG_SCANINFO,
            SCAN_MSG_ALMOSTFULL,
        }

        public enum SCAN_STATUS
        {
            SCAN_STATUS_DEVICE_READY,
            SCAN_STATUS_LOAD_PAPER,
            SCAN_STATUS_NO_PAPER,
            SCAN_STATUS_IN_CALIBRATION,
            SCAN_STATUS_SCAN_CARD_DETECTED,
        }

        public enum XSCAN_RTN_VALUE
        {
            XSCAN_I_CAPTURING,
            XSCAN_I_CAPTURING_TIMEOUT,
            XSCAN_E_INTERNAL_FAIL,
            XSCAN_E_PAPER_NOT_EXIST,
            XSCAN_E_IMAGE_KILL,
            XSCAN_E_INTERNAL_TIMEOUT,
            XSCAN_E_DEVICE_NOT_FOUND,
            XSCAN_E_PAPER_JAM,
            XSCAN_E_DEVICE_KILL,
            XSCAN_E_CALIBRATE_NEED,
            XSCAN_E_NO_RIGHT_TO_SAVE,
        }

        public enum XCALIBRATE_RTN_VALUE
        {
            ALL_FINISHED,
            XCALIBRATE_E_FAIL,
            XCALIBRATE_E_NO_RIGHT_TO_SAVE,
            XCALIBRATE_E_WHITE_PAPAER,
            XCALIBRATE_E_PAPER_EXIST,
            XCALIBRATE_E_SCANNER_INUSE_FAIL,
            XCALIBRATE_E_INTERNAL_FAIL,
            XCALIBRATE_E_NO_DEVICE,
            XCALIBRATE_E_NO_PAPER,
            XCALIBRATE_E_PAPER_JAM,
            XCALIBRATE_E_CALIBRATE_STATUS_UNCHECK,
        }

        public enum XPRE_SCAN_RTN_VALUE
        {
            XPRE_SCAN_E_INTERNAL_FAIL,
            XPRE_SCAN_E_DEVICEKILLED,
            XPRE_SCAN_E_CALIBRATE_NEED,
            XPRE_SCAN_E_PAPER_JAM,
            XPRE_SCAN_E_NO_PAPER,
            XPRE_SCAN_E_PARA_VALIDATE,
            XPRE_SCAN_E_MEMORY_ALLOCATE,
            XPRE_SCAN_E_IS_CAPTURING,
            XPRE_SCAN_E_WRITE_CONFIG,
        }

        private IntPtr secondaryCaller = IntPtr.Zero;

        /// <summary>The connected device's model.</summary>
        public string MachineName { get; set; } = "Office A8 Scanner";

        /// <summary>The device's paper sensor.</summary>
        public bool PaperOn { get; set; } = true;

        public string GetMachineName()
        {
            return MachineName;
        }

        public bool IsPaperOn()
        {
            return PaperOn;
        }

        /// <summary>
        /// Keeps the window that gets the scanner's messages; IntPtr.Zero: none.
        /// </summary>
        public void SetSecondardCaller(IntPtr hwnd)
        {
            secondaryCaller = hwnd;
        }

        public void SetCapture()
        {
            WSSystem.GetSystem().WriteLog("Scan", LOG_LEVEL.DEBUG, "SetCapture");
        }

        /// <summary>
        /// Runs on the caller's thread and posts the result to the window set by
        /// SetSecondardCaller.
        /// </summary>
        public void CalibrateScanner()
        {
            XCALIBRATE_RTN_VALUE result = PaperOn ? XCALIBRATE_RTN_VALUE.ALL_FINISHED : XCALIBRATE_RTN_VALUE.XCALIBRATE_E_NO_PAPER;
            WSSystem.GetSystem().WriteLog("Scan", LOG_LEVEL.DEBUG, "CalibrateScanner: " + result);
            if (secondaryCaller != IntPtr.Zero)
                Win32.PostMessage(secondaryCaller, Win32.RegisterWindowMessage("SCANMANGERX"), (IntPtr)SCAN_MSG.SCAN_MSG_CALIBRATE, (IntPtr)result);
        }
    }

    public class OfflineScan
    {
        public delegate void CallbackDelegate(int copiedCount, string strFileName, ref byte bCancel);

        private static readonly string[] ImageExtensions = { ".jpg", ".png", ".bmp" };

        private readonly HashSet<string> readImages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> loadedImages = new List<string>();
        private bool onlyUnread;

        /// <summary>
        /// The folder that stands for the scanner's image memory; null: no scanner connected.
        /// </summary>
        public string DeviceFolder { get; set; }

        /// <summary>Creates the folder that images are copied to.</summary>
        public bool Initialize(string target)
        {
            Directory.CreateDirectory(target);
            return true;
        }

        public bool SetFilterImageConditions(PP_OFFLINE_IMAGE_SOURCE source, PP_OFFLINE_IMAGE_SIZE size, PP_OFFLINE_IMAGE_QUALITY quality, PP_OFFLINE_IMAGE_READ_HISTORY readHistory)
        {
            onlyUnread = readHistory == PP_OFFLINE_IMAGE_READ_HISTORY.UNREAD;
            return true;
        }

        public bool IsScannerReady()
        {
            return DeviceFolder != null && Directory.Exists(DeviceFolder);
        }

        public int GetImageCount()
        {
            return GetImages().Length;
        }

        /// <summary>
        /// Copies each image into target, calling cb after each; stops when cb sets bCancel to 1.
        /// Returns the count copied.
        /// </summary>
        public int LoadImages(string target, CallbackDelegate cb)
        {
            int copied = 0;
            foreach (string image in GetImages())
            {
                string copy = Path.Combine(target, Path.GetFileName(image));
                File.Copy(image, copy, true);
                loadedImages.Add(image);
                copied++;
                byte bCancel = 0;
                cb(copied, copy, ref bCancel);
                if (bCancel == 1)
                    break;
            }
            return copied;
        }

        /// <summary>Marks the copied images read.</summary>
        public void UpdateLoadingStateToCatch()
        {
            readImages.UnionWith(loadedImages);
        }

        public void DeleteLoadedImages()
        {
            foreach (string image in loadedImages)
                File.Delete(image);
        }

        /// <summary>Forgets the copied images.</summary>
        public void Uninitialize()
        {
            loadedImages.Clear();
        }

        private string[] GetImages()
        {
            if (!IsScannerReady())
                return new string[0];
            return Directory.GetFiles(DeviceFolder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Where(f => !onlyUnread || !readImages.Contains(f))
                .OrderBy(f => f)
                .ToArray();
        }
    }
}
