/*
 * Holds one scheduled meeting: its start, end and creation times, title, owner, conference number,
 * password, participants and recurrence fields. Every field has an initializer, so none is null
 * after construction.
 */
using System;

namespace VellaLix.Service.Types
{
    public class DBScheduleInfo
    {
        public string id = "";
        public Int64 startTime = 0;
        public Int64 endTime = 0;
        public string title = "";
        public string address = "";
        public string details = "";
        public Int64 owner = 0;
        public string ownerName = "";
        public string ownerAvatar = "";
        public int autoInvite = 0;
        public string conferenceNumber = "";
        public Int64 createTime = 0;
        public int week = 0;
        public string password = "";
        public string participants = "";
        public string beginDay = "";
        public string endDay = "";
        public string yearWeek = "";
        public int dayOfWeek = 0;
        public int meetingType = 0;
        public string periodDetail = "";
        /// <summary>
        /// periodIndex starts at -1 and type at 1; these are the only defaults in this class that
        /// are not zero or empty.
        /// </summary>
        public int periodIndex = -1;
        public int type = 1;
        public string liveUrl = string.Empty;
    }
}
