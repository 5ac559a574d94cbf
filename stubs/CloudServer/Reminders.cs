// Stands in for the product's conferencing cloud: the scheduled-meeting reminder. Once a second it looks for the
// schedules whose reminder time (data file's "reminderMinutes" before the start) has come and whose start has not
// passed, and sends each once to its owner and participants as the business message NotificationMgr reads
// (subType 26, the schedule as its requestContent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace CloudServer
{
    public class Reminders
    {
        private const int SUB_TYPE_SCHEDULE_MEETING = 26;
        private readonly Store mStore;
        private readonly long mAheadMs;
        private readonly HashSet<string> mSent = new HashSet<string>();   // "id|startTime" reminded
        private readonly Timer mTimer;

        public Reminders(Store store)
        {
            mStore = store;
            mAheadMs = (store.data["reminderMinutes"] == null ? 15 : (long)store.data["reminderMinutes"]) * 60000;
            mTimer = new Timer(tick, null, 1000, 1000);
        }

        private void tick(object state)
        {
            lock (mStore.sync)
            {
                long now = Store.nowMs();
                foreach (JsonObject ev in mStore.schedules.Where(e => e["startTime"] != null))
                {
                    long start = (long)ev["startTime"];
                    if (now < start - mAheadMs || now >= start || !mSent.Add(Store.str(ev, "id") + "|" + start))
                    {
                        continue;
                    }
                    mStore.log("reminder of schedule id=" + Store.str(ev, "id") + " title=" + Store.str(ev, "title"));
                    foreach (string p in mStore.schedulePrincipals(ev))
                    {
                        mStore.business(p, SUB_TYPE_SCHEDULE_MEETING, ev.ToJsonString(Store.jsonOptions));
                    }
                }
            }
        }
    }
}
