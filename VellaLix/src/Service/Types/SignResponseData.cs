using System;

namespace VellaLix.Service.Types
{
    public class SignResponseData
    {
		public string questionnaireId;
		public string conferenceNo; // the calling number of MCU
		public string meetingId;  // The reservaion Id 
		public string status; //Status whether is done or not. RESOLVED represents done, UNRESOLVED represents doing something, default is UNRESOLVED
		public string open; //Is the questionnaire opened
		public int invitedTotal;
		public int signedTotal;
		public int absentedTotal;
		public Int64 timeStart;
		public Int64 timeEnd;
    }
}
