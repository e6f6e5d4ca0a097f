// Stand-in for the host program (namespace WSBSystem). The host, its recognition engine and its
// card database are not rebuilt: WSSystem hands out the host's objects, reads the string tables,
// shows message boxes, and queues cards for a recognition that only records them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using WSBGlobal;
using WSBKernel;
using WSBScan;
using WSBUtility;

namespace WSBSystem
{
    public class WSSystem
    {
        private static readonly Lazy<WSSystem> system = new Lazy<WSSystem>(() => new WSSystem());

        private readonly WSEvent wsEvent = new WSEvent();
        private readonly GlobalObj globalObj = new GlobalObj();
        private readonly WCProject currProject = new WCProject();
        private readonly Product product = new Product();
        private readonly KernelSet kernelSet = new KernelSet();
        private readonly WSScan scan = new WSScan();
        private readonly OfflineScan offScan = new OfflineScan();

        private readonly Queue<KeyValuePair<ulong, XRecogParam>> recogQueue = new Queue<KeyValuePair<ulong, XRecogParam>>();
        private ulong lastRecogID = 0;
        private Thread recogThread;

        public static WSSystem GetSystem()
        {
            return system.Value;
        }

        public WSEvent GetEvent()
        {
            return wsEvent;
        }

        public GlobalObj GetGlobalObj()
        {
            return globalObj;
        }

        public WCProject GetCurrProject()
        {
            return currProject;
        }

        public Product GetProduct()
        {
            return product;
        }

        public KernelSet GetKernelSet(bool bInit)
        {
            return kernelSet;
        }

        public WSScan GetScan()
        {
            return scan;
        }

        public OfflineScan GetOffScan()
        {
            return offScan;
        }

        /// <summary>
        /// Returns the text stored for nID in the string table file strTable ("id=text" lines, UTF-8)
        /// in the application's base folder; "" when the file or the id is missing.
        /// </summary>
        public string GetUIString(string strTable, int nID)
        {
            string path = Path.Combine(AppContext.BaseDirectory, strTable);
            if (!File.Exists(path))
                return "";
            string prefix = nID + "=";
            foreach (string line in File.ReadLines(path, Encoding.UTF8))
            {
                if (line.StartsWith(prefix, StringComparison.Ordinal))
                    return line.Substring(prefix.Length);
            }
            return "";
        }

        public void WriteLog(string strModule, LOG_LEVEL level, string strText)
        {
            Console.Error.WriteLine("[" + strModule + "] " + level + ": " + strText);
        }

        public MessageBoxResult ShowMessageBox(string strText, MessageBoxButton button, Window owner = null, MessageBoxImage image = MessageBoxImage.None, string strCaption = null, string strDetail = null, bool bRtlReading = false)
        {
            if (!string.IsNullOrEmpty(strDetail))
                strText += Environment.NewLine + strDetail;
            MessageBoxOptions options = bRtlReading ? MessageBoxOptions.RtlReading : MessageBoxOptions.None;
            if (owner != null)
                return MessageBox.Show(owner, strText, strCaption ?? "", button, image, MessageBoxResult.None, options);
            return MessageBox.Show(strText, strCaption ?? "", button, image, MessageBoxResult.None, options);
        }

        /// <summary>
        /// Queues the card for recognition and returns its recognition id. A background thread
        /// records the queued cards in order, raising OnCardInserted for each and
        /// OnAutoRecogCompleted once the queue has stayed empty for about two seconds.
        /// </summary>
        public ulong AutoRecogCardtoDB(XRecogParam param, bool bShowUI, bool bAsync)
        {
            lock (recogQueue)
            {
                ulong recogID = ++lastRecogID;
                recogQueue.Enqueue(new KeyValuePair<ulong, XRecogParam>(recogID, param));
                Monitor.Pulse(recogQueue);
                if (recogThread == null)
                {
                    recogThread = new Thread(RecogWorker) { IsBackground = true };
                    recogThread.Start();
                }
                return recogID;
            }
        }

        private void RecogWorker()
        {
            bool recognized = false;
            while (true)
            {
                KeyValuePair<ulong, XRecogParam>? item = null;
                lock (recogQueue)
                {
                    // Callers may still be adding cards one at a time, so a run counts as completed
                    // only after the queue has stayed empty for a while.
                    if (recogQueue.Count > 0 || Monitor.Wait(recogQueue, recognized ? 2000 : Timeout.Infinite))
                        item = recogQueue.Dequeue();
                }
                // The events are raised outside the lock: the UI thread may be queuing cards.
                if (item == null)
                {
                    recognized = false;
                    RaiseOnUIThread(() => wsEvent.RaiseAutoRecogCompleted(this));
                }
                else
                {
                    recognized = true;
                    RecogCard(item.Value.Key, item.Value.Value);
                }
            }
        }

        private void RecogCard(ulong recogID, XRecogParam param)
        {
            WCCard card = new WCCard
            {
                CardID = Guid.NewGuid().ToString("N"),
                FrontFile = param.FrontFile,
                BackFile = param.BackFile,
                FrontCharset = param.FrontCharset,
                BackCharset = param.BackCharset,
                CateID = param.CateID,
                LabelID = param.LabelID,
            };
            if (param.IsInsertToDB)
                globalObj.CardCollection.Add(card);
            param.Success = true;
            WriteLog("Recog", LOG_LEVEL.DEBUG, "Card " + recogID + " recognized: " + card.FrontFile);
            CardEventArgs args = new CardEventArgs(recogID, new List<WCCard> { card });
            RaiseOnUIThread(() => wsEvent.RaiseCardInserted(this, args));
        }

        /// <summary>
        /// The windows touch their controls in the handlers, so the events run on the application's
        /// dispatcher when there is one.
        /// </summary>
        private static void RaiseOnUIThread(Action raise)
        {
            Application app = Application.Current;
            if (app != null)
                app.Dispatcher.Invoke(raise);
            else
                raise();
        }
    }

    public class WSEvent
    {
        public delegate void EventCard(object sender, CardEventArgs e);

        public event EventCard OnCardInserted;
        public event EventHandler OnAutoRecogCompleted;

        /// <summary>The host refreshes its category counts; the stand-in logs the call.</summary>
        public void NotifyUpdateAllCategoryNumber(object sender, EventArgs e)
        {
            WSSystem.GetSystem().WriteLog("Event", LOG_LEVEL.DEBUG, "NotifyUpdateAllCategoryNumber");
        }

        /// <summary>The host refreshes its views; the stand-in logs the call.</summary>
        public void NotifyClientViewUpdateUI()
        {
            WSSystem.GetSystem().WriteLog("Event", LOG_LEVEL.DEBUG, "NotifyClientViewUpdateUI");
        }

        internal void RaiseCardInserted(object sender, CardEventArgs e)
        {
            OnCardInserted?.Invoke(sender, e);
        }

        internal void RaiseAutoRecogCompleted(object sender)
        {
            OnAutoRecogCompleted?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class CardEventArgs : EventArgs
    {
        public readonly ulong ulRecogID;
        public readonly List<WCCard> rCardList;

        public CardEventArgs(ulong recogID, List<WCCard> cardList)
        {
            ulRecogID = recogID;
            rCardList = cardList;
        }
    }

    /// <summary>A card record as recognition inserts it.</summary>
    public class WCCard
    {
        public string CardID { get; set; }
        public string FrontFile { get; set; }
        public string BackFile { get; set; }
        public WRECOG_CharSet FrontCharset { get; set; }
        public WRECOG_CharSet BackCharset { get; set; }
        public string CateID { get; set; }
        public string LabelID { get; set; }
    }

    public class XRecogParam
    {
        public string FrontFile { get; set; }
        public string BackFile { get; set; }
        public WRECOG_CharSet FrontCharset { get; set; }
        public WRECOG_CharSet BackCharset { get; set; }
        public string CateID { get; set; }
        public string LabelID { get; set; }
        public bool Success { get; set; }
        public bool IsDirectScan { get; set; }
        public bool IsInsertToDB { get; set; }
        public bool IsAutoRecog { get; set; }
        public MatomoAnalytics.PADD_CARD_SOURCE AddCardSource { get; set; }
        public ulong RecogID { get; set; }
    }

    /// <summary>Usage analytics is not rebuilt: only the card source that the windows hand on.</summary>
    public static class MatomoAnalytics
    {
        public enum PADD_CARD_SOURCE
        {
            ADD_CARD_ADF_BULK,
        }
    }

    /// <summary>The open card project.</summary>
    public class WCProject
    {
        public enum ProjectFolderID
        {
            SCAN_OFFLINE,
        }

        public WRECOG_CharSet LangFront { get; set; } = WRECOG_CharSet.RECOG_CHARSET_ENGLISH;
        public WRECOG_CharSet LangBack { get; set; } = WRECOG_CharSet.RECOG_CHARSET_UNKNOWN;
        public string ProjectFolder { get; set; } = Path.Combine(Path.GetTempPath(), "WSAScanWzd");

        /// <summary>The project's folder for id, created when missing.</summary>
        public string GetPath(ProjectFolderID id)
        {
            string path = Path.Combine(ProjectFolder, id.ToString());
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public class Product
    {
        /// <summary>The longest image side, in pixels, that the product accepts.</summary>
        public int ImageMaxLength { get; set; } = 5000;
    }

    /// <summary>The recognition languages, in the order WRECOG_CharSet declares them.</summary>
    public class KernelSet
    {
        private readonly WSCharSet[] languages = typeof(WRECOG_CharSet)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (WRECOG_CharSet)f.GetValue(null))
            .Where(c => c != WRECOG_CharSet.RECOG_CHARSET_UNKNOWN)
            .Select(c => new WSCharSet(c))
            .ToArray();

        public int LangCount
        {
            get { return languages.Length; }
        }

        public WSCharSet this[int index]
        {
            get { return languages[index]; }
        }
    }

    public class WSCharSet
    {
        public WSCharSet(WRECOG_CharSet id)
        {
            uID = id;
        }

        public WRECOG_CharSet uID { get; }

        /// <summary>The language's name, e.g. "Traditional Chinese".</summary>
        public override string ToString()
        {
            string name = uID.ToString().Replace("RECOG_CHARSET_", "").Replace('_', ' ').ToLowerInvariant();
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name);
        }
    }
}
