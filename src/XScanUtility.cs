/*
 * Turns return codes from scanning, calibration and pre-scan checks into strID values, and turns
 * scan codes into display text as well. GetScanRtnErrorString gets the id from GetScanRtnError,
 * fills in a folder for the save-permission case and appends the raw code. A code not listed in a
 * switch falls to the default branch and maps to a success id. Several distinct codes share one
 * id.
 */
using System;
using WSBScan;
using WSBUtility;
using WSBGlobal;
using static WSAScanWzd.MLG_WSASCAN;
using WSBSystem;
using System.IO;

namespace WSAScanWzd
{
    public static class XScanUtility
    {

        public static string GetScanRtnErrorString(WSScan.XSCAN_RTN_VALUE xrv)
        {
            // GetScanRtnError writes a debug log entry, so each call here logs once.
            strID id = GetScanRtnError(xrv);
            // The numeric value of the id is the key into the WSASCAN.MLG string table.
            string str = WSSystem.GetSystem().GetUIString("WSASCAN.MLG", (int)id);

            if (xrv == WSScan.XSCAN_RTN_VALUE.XSCAN_E_NO_RIGHT_TO_SAVE)
            {
                // The folder under local application data is rebuilt here for the message, and
                // Path.GetPathRoot gives its drive root, for example C:\ for a folder on drive C.
                string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Sollano\\iScan2\\CardTemp\\";
                string driver = Path.GetPathRoot(tempPath);
                // The root fills {0} and the full folder fills {1} of the looked-up text.
                str = string.Format(str, driver, tempPath);
            }

            // Appends the code's enum name in parentheses on a new line, for example
            // "\n(XSCAN_E_PAPER_JAM)"; an undefined value shows as its number.
            str += string.Format("\n({0})", xrv);

            return str;
        }

        public static strID GetScanRtnError(WSScan.XSCAN_RTN_VALUE srv)
        {
            WSSystem.GetSystem().WriteLog("ScanWizard", LOG_LEVEL.LOG_DEBUG, "GetScanRtnError(): " + srv.ToString());

            // A capture timeout counts as a busy scanner, an image kill and an internal timeout
            // fold into internal failure, and a device kill reads as device not found.
            switch (srv)
            {
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_INTERNAL_FAIL:
                    return strID.IDS_SCAN_PRE_INTERNAL_FAIL;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_PAPER_NOT_EXIST:
                    return strID.IDS_SCAN_PRE_PAPER_NOT_EXIST;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_I_CAPTURING:
                case WSScan.XSCAN_RTN_VALUE.XSCAN_I_CAPTURING_TIMEOUT:
                    return strID.IDS_SCAN_PRE_SCANNER_BUSY;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_IMAGE_KILL:
                    return strID.IDS_SCAN_PRE_INTERNAL_FAIL;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_INTERNAL_TIMEOUT:
                    return strID.IDS_SCAN_PRE_INTERNAL_FAIL;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_DEVICE_NOT_FOUND:
                    return strID.IDS_SCAN_PRE_DEVICE_NOT_FOUND;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_PAPER_JAM:
                    return strID.IDS_SCAN_PRE_PAPER_JAM;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_DEVICE_KILL:
                    return strID.IDS_SCAN_PRE_DEVICE_NOT_FOUND;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_CALIBRATE_NEED:
                    return strID.IDS_SCAN_PRE_CALIBRATE_NEEDED;
                case WSScan.XSCAN_RTN_VALUE.XSCAN_E_NO_RIGHT_TO_SAVE:
                    return strID.IDS_SCAN_SAVE_IMAGE_FAIL;
                // Every code not named above returns IDS_SUCCESS, so the id alone does not tell an
                // unmapped failure from success.
                default:
                    return strID.IDS_SUCCESS;
            }
        }

        /// <summary>
        /// Unlike the other two mappers, this one writes no log entry.
        /// </summary>
        public static strID GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE crv)
        {
            switch (crv)
            {
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_FAIL:
                // A missing save right during calibration gives the generic calibration failure,
                // while during scanning it gets its own save-failure id.
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_NO_RIGHT_TO_SAVE:
                    return strID.IDS_CALIBRATE_RTN_FAIL;
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_WHITE_PAPAER:
                    return strID.IDS_CALIBRATE_RTN_WHITE_PAPER;
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_PAPER_EXIST:
                    return strID.IDS_CALIBRATE_RTN_PAPER_EXIST;
                // Here an internal failure reads as a busy scanner, whereas the scan and pre-scan
                // mappers give the internal-failure id for it.
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_SCANNER_INUSE_FAIL:
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_INTERNAL_FAIL:
                    return strID.IDS_SCAN_PRE_SCANNER_BUSY;
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_NO_DEVICE:
                    return strID.IDS_SCAN_PRE_DEVICE_NOT_FOUND;
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_NO_PAPER:
                    return strID.IDS_SCAN_PRE_PAPER_NOT_EXIST;
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_PAPER_JAM:
                    return strID.IDS_SCAN_PRE_PAPER_JAM;
                case WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_CALIBRATE_STATUS_UNCHECK:
                    return strID.IDS_CALIBRATE_RTN_FAIL;
                // Unlisted values return IDS_CALIBRATE_SUCCESS, a different id from the
                // IDS_SUCCESS that the scan mappers return.
                default:
                    return strID.IDS_CALIBRATE_SUCCESS;
            }
        }

        public static strID GetPreCheckError(WSScan.XPRE_SCAN_RTN_VALUE psrv)
        {
            // Logs at LOG_NORMAL, unlike the LOG_DEBUG entry in GetScanRtnError.
            WSSystem.GetSystem().WriteLog("ScanWizard", LOG_LEVEL.LOG_NORMAL, "GetPreCheckError(): " + psrv.ToString());

            switch (psrv)
            {
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_INTERNAL_FAIL:
                    return strID.IDS_SCAN_PRE_INTERNAL_FAIL;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_DEVICEKILLED:
                    return strID.IDS_SCAN_PRE_INTERNAL_FAIL;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_CALIBRATE_NEED:
                    return strID.IDS_SCAN_PRE_CALIBRATE_NEEDED;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_PAPER_JAM:
                    return strID.IDS_SCAN_PRE_PAPER_JAM;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_NO_PAPER:
                    return strID.IDS_SCAN_PRE_PAPER_NOT_EXIST;
                // Parameter validation and memory allocation failures have ids that the scan-time
                // mapper never returns.
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_PARA_VALIDATE:
                    return strID.IDS_SCAN_PRE_PARAM_NOT_VALIDATE;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_MEMORY_ALLOCATE:
                    return strID.IDS_SCAN_PRE_MEMORY_ALLOC_FAIL;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_IS_CAPTURING:
                    return strID.IDS_SCAN_PRE_SCANNER_BUSY;
                case WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_WRITE_CONFIG:
                    return strID.IDS_SCAN_PRE_INTERNAL_FAIL;
                // Unlisted values return IDS_SUCCESS.
                default:
                    return strID.IDS_SUCCESS;
            }
        }
    }
}
