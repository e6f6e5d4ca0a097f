using System;
using WSAScanWzd;
using WSBScan;
using WSBSystem;
using Xunit;
using static WSAScanWzd.MLG_WSASCAN;

namespace WSAScanWzd.Tests
{
    public class XScanUtilityTests
    {
        private static string UIString(strID id)
        {
            return WSSystem.GetSystem().GetUIString("WSASCAN.MLG", (int)id);
        }

        [Fact]
        public void ScanResultMessageIsTheTableTextAndTheCode()
        {
            string text = XScanUtility.GetScanRtnErrorString(WSScan.XSCAN_RTN_VALUE.XSCAN_E_PAPER_JAM);

            Assert.Equal("The paper is jammed in the scanner.\n(XSCAN_E_PAPER_JAM)", text);
        }
    }
}
