// Stand-in for the external equipment framework (Aitex.Core.RT.DataCollection): stores the DATA values
// subscribed with FLAG.SaveDB in the database every period.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.DBCore;
using Aitex.Core.Util;

namespace Aitex.Core.RT.DataCollection
{
    public class DataCollectionManager : Singleton<DataCollectionManager>
    {
        private const int PeriodMs = 10000;
        private Timer _timer;

        public void Initialize(string dbName)
        {
            _timer = new Timer(_ => Collect(), null, PeriodMs, PeriodMs);
        }

        internal void Collect()
        {
            List<string> keys;
            lock (DATA.Items)
                keys = DATA.Items.Where(x => x.Value.Item2 == SubscriptionAttribute.FLAG.SaveDB).Select(x => x.Key).ToList();
            DateTime now = DateTime.Now;
            foreach (string key in keys)
                Singleton<DatabaseManager>.Instance.Execute("INSERT INTO data_collection (time, name, value) VALUES (@p0, @p1, @p2)",
                    now, key, Convert.ToString(DATA.Poll(key)));
        }

        public void Terminate() { _timer?.Dispose(); }
    }
}
