// Stand-in for the host program's global state (namespace WSBGlobal): the card database is not
// rebuilt, CardCollection only keeps the card records that recognition inserts.
using System.Collections.ObjectModel;
using WSBSystem;

namespace WSBGlobal
{
    public class GlobalObj
    {
        // Volatile: the offline wizard polls these on a worker thread while the UI thread sets them.
        private volatile bool isOfflineRecoging;
        private volatile bool isCancelOfflineRecoging;

        public CardCollection CardCollection { get; } = new CardCollection();

        public bool IsOfflineRecoging
        {
            get { return isOfflineRecoging; }
            set { isOfflineRecoging = value; }
        }

        public bool IsCancelOfflineRecoging
        {
            get { return isCancelOfflineRecoging; }
            set { isCancelOfflineRecoging = value; }
        }
    }

    public class CardCollection : Collection<WCCard>
    {
        public string CurrentAddCategoryID { get; set; } = "";

        public string CurrentLabel { get; set; } = "";

        public string GetCurrentAddCategoryID()
        {
            return CurrentAddCategoryID;
        }

        public string GetCurrentLabel()
        {
            return CurrentLabel;
        }
    }
}
