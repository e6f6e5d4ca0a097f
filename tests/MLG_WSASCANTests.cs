using Xunit;

namespace WSAScanWzd.Tests
{
    public class MLG_WSASCANTests
    {
        [Fact]
        public void IndexerGivesTheTableTextOrTheKey()
        {
            MLG_WSASCAN text = new MLG_WSASCAN();

            Assert.Equal("Calibrate", text["ID_CALIBRATE"]);
            // ID_SCAN_WIZARD has no text in the table; an unknown name reads as id 0, which has none.
            Assert.Equal("ID_SCAN_WIZARD", text["ID_SCAN_WIZARD"]);
            Assert.Equal("ID_NOT_AN_ID", text["ID_NOT_AN_ID"]);
        }
    }
}
