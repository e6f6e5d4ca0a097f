/*
 * Tests how XScanUtility maps scan, calibration and pre-scan return codes to strID message ids,
 * and the text it builds for a scan result. Several codes share one message. A code outside the
 * mapped ones, such as 999, gets the success id rather than an error.
 */
using WSBScan;
using Xunit;
using static WSAScanWzd.MLG_WSASCAN;

namespace WSAScanWzd.Tests
{
    public class XScanUtilityTests
    {
        [Fact]
        public void ScanResultMessageIsTheTableTextAndTheCode()
        {
            string text = XScanUtility.GetScanRtnErrorString(WSScan.XSCAN_RTN_VALUE.XSCAN_E_PAPER_JAM);

            // The expected text is the table string, a "\n" (not Environment.NewLine), and then
            // the code's enum name in parentheses.
            Assert.Equal("The paper is jammed in the scanner.\n(XSCAN_E_PAPER_JAM)", text);
        }

        [Fact]
        public void NoRightToSaveNamesTheDriveAndTheFolder()
        {
            string text = XScanUtility.GetScanRtnErrorString(WSScan.XSCAN_RTN_VALUE.XSCAN_E_NO_RIGHT_TO_SAVE);

            // This message has {0} and {1} placeholders for the drive and the folder. The test
            // checks that both are filled and that the folder ends in \CardTemp\, but leaves the
            // drive itself unchecked.
            Assert.StartsWith("The scanned image could not be saved. Please make sure that drive ", text);
            Assert.DoesNotContain("{0}", text);
            Assert.DoesNotContain("{1}", text);
            Assert.Contains(@"\CardTemp\ can be written.", text);
            Assert.EndsWith("\n(XSCAN_E_NO_RIGHT_TO_SAVE)", text);
        }

        [Fact]
        public void ScanResultsShareMessagesAndUnlistedOnesReadAsSuccess()
        {
            Assert.Equal(strID.IDS_SCAN_PRE_INTERNAL_FAIL, XScanUtility.GetScanRtnError(WSScan.XSCAN_RTN_VALUE.XSCAN_E_IMAGE_KILL));
            Assert.Equal(strID.IDS_SCAN_PRE_INTERNAL_FAIL, XScanUtility.GetScanRtnError(WSScan.XSCAN_RTN_VALUE.XSCAN_E_INTERNAL_TIMEOUT));
            // A killed device reads as "device not found", not as an internal failure.
            Assert.Equal(strID.IDS_SCAN_PRE_DEVICE_NOT_FOUND, XScanUtility.GetScanRtnError(WSScan.XSCAN_RTN_VALUE.XSCAN_E_DEVICE_KILL));
            Assert.Equal(strID.IDS_SCAN_PRE_SCANNER_BUSY, XScanUtility.GetScanRtnError(WSScan.XSCAN_RTN_VALUE.XSCAN_I_CAPTURING_TIMEOUT));
            // XSCAN_E_NO_RIGHT_TO_SAVE gets the save-image id; its calibration counterpart below
            // gets the general calibration failure id instead.
            Assert.Equal(strID.IDS_SCAN_SAVE_IMAGE_FAIL, XScanUtility.GetScanRtnError(WSScan.XSCAN_RTN_VALUE.XSCAN_E_NO_RIGHT_TO_SAVE));
            // 999 matches no enum member, so the cast exercises the fallback case.
            Assert.Equal(strID.IDS_SUCCESS, XScanUtility.GetScanRtnError((WSScan.XSCAN_RTN_VALUE)999));
        }

        [Fact]
        public void CalibrationResultsShareMessagesAndUnlistedOnesReadAsCalibrated()
        {
            Assert.Equal(strID.IDS_CALIBRATE_RTN_FAIL, XScanUtility.GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_NO_RIGHT_TO_SAVE));
            Assert.Equal(strID.IDS_CALIBRATE_RTN_FAIL, XScanUtility.GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_CALIBRATE_STATUS_UNCHECK));
            // An internal calibration failure is reported as "scanner busy", not as a calibration
            // failure.
            Assert.Equal(strID.IDS_SCAN_PRE_SCANNER_BUSY, XScanUtility.GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_INTERNAL_FAIL));
            Assert.Equal(strID.IDS_SCAN_PRE_PAPER_NOT_EXIST, XScanUtility.GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_NO_PAPER));
            Assert.Equal(strID.IDS_CALIBRATE_RTN_PAPER_EXIST, XScanUtility.GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE.XCALIBRATE_E_PAPER_EXIST));
            // ALL_FINISHED, the value CalibrateScanner posts when paper is present, maps to the
            // calibrate-success id.
            Assert.Equal(strID.IDS_CALIBRATE_SUCCESS, XScanUtility.GetCalibrateErr(WSScan.XCALIBRATE_RTN_VALUE.ALL_FINISHED));
        }

        [Fact]
        public void PreScanChecksShareMessagesAndUnlistedOnesReadAsSuccess()
        {
            Assert.Equal(strID.IDS_SCAN_PRE_INTERNAL_FAIL, XScanUtility.GetPreCheckError(WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_DEVICEKILLED));
            Assert.Equal(strID.IDS_SCAN_PRE_INTERNAL_FAIL, XScanUtility.GetPreCheckError(WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_WRITE_CONFIG));
            // A pre-scan while the scanner is already capturing reads as busy, the same id a
            // capture timeout gets.
            Assert.Equal(strID.IDS_SCAN_PRE_SCANNER_BUSY, XScanUtility.GetPreCheckError(WSScan.XPRE_SCAN_RTN_VALUE.XPRE_SCAN_E_IS_CAPTURING));
            Assert.Equal(strID.IDS_SUCCESS, XScanUtility.GetPreCheckError((WSScan.XPRE_SCAN_RTN_VALUE)999));
        }
    }
}
