/*
 * Resolves UI text for the scan wizard from the WSASCAN.MLG string table: a key name is parsed
 * into the strID enum, and its numeric value is the table index passed to the system's string
 * lookup.
 */
using System;
using WSBSystem;

namespace WSAScanWzd
{
    public class MLG_WSASCAN
    {
        /// <summary>
        /// Values are indexes into the WSASCAN.MLG string table. Unnumbered members count on from
        /// the previous one, so ID_DELETE_IMAGE is 8 and IDS_CALIBRATE_RTN_FAIL is 50; adding one
        /// in the middle shifts every following id up to IDS_SUCCESS.
        /// </summary>
        public enum strID
        {
            ID_SCAN_WIZARD = 5,
            ID_FRONT = 6,
            ID_BACK = 7,
            ID_DELETE_IMAGE,
            ID_EXCHANGE,
            ID_CARD,
            ID_RECOGINED,
            ID_SCANNER_CONTROL,
            ID_CONNECT,
            ID_AUTO_DETECT,
            ID_OFFLINE_SCAN_WIZARD,
            ID_LOAD_AND_WAIT,
            ID_CARD_IN_SCANNER,
            ID_RECOG,
            ID_NO_CARD_IN_SCANNER,
            ID_CLOSE,
            ID_RECOGING,
            ID_CALIBRATE_SCANNER,
            ID_SCAN,
            ID_CALIBRATE,
            ID_CALIBRATE_TIP_A6COLOR,
            ID_CALIBRATE_TIP_A8OFFICE,
            ID_CALIBRATE_TIP_A8ULTRA2,
            ID_CALIBRATE_TIP_A4PP,
            ID_SUER_SCANNER_CNT,
            ID_PLS_VERTIFY,
            ID_SURETO_RECOG_ONE,
            ID_SUER_TO_DELETE,
            ID_NO_CNT,
            ID_FINISH,
            ID_SCAN_AND_RECOG,
            ID_SURE_TO_SCAN,
            ID_CONTACT,
            ID_CARD_IMAGE,
            ID_SURE_TO_DEL_SCANIMAGE,
            IDS_SCAN_PRE_DEVICE_NOT_FOUND,
            IDS_SCAN_PRE_CALIBRATE_NEEDED,
            IDS_SCAN_PRE_PAPER_NOT_EXIST,
            IDS_SCAN_PRE_PARAM_NOT_VALIDATE,
            IDS_SCAN_PRE_INTERNAL_FAIL,
            IDS_SCAN_PRE_MEMORY_ALLOC_FAIL,
            IDS_SCAN_PRE_SCANNER_BUSY,
            IDS_SCAN_PRE_PAPER_JAM,
            IDS_CALIBRATE_RTN_WHITE_PAPER,
            IDS_CALIBRATE_RTN_NO_RIGHT_TO_SAVE,
            IDS_CALIBRATE_RTN_FAIL,
            IDS_CALIBRATE_RTN_PAPER_EXIST,

            /// <summary>
            /// Explicit values from here on fix these ids; IDS_CALIBRATE_RTN_PAPER_EXIST ends at
            /// 51, so 52 has no member.
            /// </summary>
            IDS_SUCCESS = 53,
            IDS_CALIBRATE_SUCCESS = 54,
            IDS_SCAN_SAVE_IMAGE_FAIL = 55,

            ID_NORVELIX_IMPORTING = 56,
            ID_NORVELIX_SUCCESS_COUNT = 57,
            ID_NORVELIX_FAIL_COUNT = 58,

            ID_SCAN_MODE = 59,
            ID_SINGLE_SIDE = 60,
            ID_DOUBLE_SIDE = 61,
            ID_FRONT_UP = 62,
            ID_BACK_UP = 63,
            ID_FRONT_DOWN = 64,
            ID_BACK_DOWN = 65,
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts numeric text, so "53" gives IDS_SUCCESS;
        /// null, empty or unknown names throw and yield default(strID), value 0, which no member
        /// uses.
        /// </summary>
        public static strID GetIDByString(string oneStr)
        {
            try
            {
                return (strID)Enum.Parse(typeof(strID), oneStr);
            }
            catch (Exception)
            {
                return default(strID);
            }
        }

        /// <summary>
        /// Looks a key name up in the table. When the table has no text for the id, the key itself
        /// is returned so the UI still shows something, and with no system instance the result is
        /// an empty string. Unlike WSCalibrateWZD.GetString, escaped line breaks are not converted.
        /// </summary>
        public string this[string strKey]
        {
            get
            {
                strID id = GetIDByString(strKey);
                if (WSSystem.GetSystem() != null)
                {
                    string strValue = WSSystem.GetSystem().GetUIString("WSASCAN.MLG", (int)id);

                    //系統字串沒對應時
                    if (string.IsNullOrEmpty(strValue))
                        return strKey;
                    return strValue;
                }
                return "";
            }
        }
    }
}
