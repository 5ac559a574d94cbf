/*
 * Represents one call-history entry: the peer device, the call time in ticks, a category and
 * display images. A record is built either from a live device or from a stored database row.
 * convertToCallRecordInfo turns a record back into a row for saving, and the two private helpers
 * map device types to and from the integer stored in that row. ShowTime formats the stored time
 * relative to the current date for display.
 */
using System;
using VellaLix.Service;
using VellaLix.Service.Types;
using FenmeVex.ViewModel;
using System.Windows.Media.Imaging;

namespace FenmeVex.ViewModel
{
    class CallRecord
    {
		/// <summary>
		/// Values for category; the one-argument device constructor stores CALLING (0).
		/// </summary>
		public const Int32 CALLING = 0;
		public const Int32 CALLED = 1;

		private DeviceInfo peer;
		private long date;
		private Int32 category;
		private BitmapImage frameImage;
		private BitmapImage image;

		public CallRecord(DeviceInfo device,Int32 category)
		{
            // Keeps the result of Clone rather than the caller's device reference.
            peer = device.Clone();
            date = DateTime.Now.Ticks;
			this.category = category;
            // Galvelio peers get a contact image plus a background frame; every other type gets
            // only the conference frame and leaves image null.
            if (device.Type == EDeviceType.EDTGalvelio)
            {
                image = (BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
                frameImage = (BitmapImage)System.Windows.Application.Current.FindResource("imageGalvelioBG");
            }
            else
            {
                frameImage = (BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulConference");
            }
		}

        public CallRecord(DeviceInfo device)
		{
            peer = device.Clone();
            date = DateTime.Now.Ticks;
			category = 0;

            if (device.Type==EDeviceType.EDTGalvelio)
            {
                image = (BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
                frameImage = (BitmapImage)System.Windows.Application.Current.FindResource("imageGalvelioBG");
            }
            else
            {
                frameImage = (BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulConference");
            }

		}

		public CallRecord(DBCallRecordInfo info)
		{
            // All four strings must be non-null, since Trim is called on each. The stored integer
            // type is mapped back through getDeviceType, and the sixth argument is always empty.
            peer = new DeviceInfo(info.id.Trim(), info.displayName.Trim(), info.dialNumber.Trim(), info.portrailUrl.Trim(),getDeviceType(info.type), string.Empty,info.needPassword);
			date = info.date;
			category = info.category;
            if (peer.Type == EDeviceType.EDTGalvelio)
            {
                image = (BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulContact");
                frameImage = (BitmapImage)System.Windows.Application.Current.FindResource("imageGalvelioBG");
            }
            else
            {
                frameImage = (BitmapImage)System.Windows.Application.Current.FindResource("imageDefaulConference");
            }

		}
		
		/// <summary>
		/// Builds a storable row from the record; the device type is stored as the integer from
		/// deviceTypeToInt32.
		/// </summary>
		public DBCallRecordInfo convertToCallRecordInfo()
		{
			DBCallRecordInfo info = new DBCallRecordInfo();
			info.displayName = peer.DisplayName;
			info.dialNumber = peer.Number;
			info.portrailUrl = peer.PortrailUrl;
            info.type = deviceTypeToInt32(peer.Type);
            info.needPassword = peer.NeedPassword;
			info.date = date;
			info.category = category;

            // For these two types the id becomes the number plus "@CONFNO", e.g. 8001 gives
            // "8001@CONFNO"; for other types id keeps the new object's default.
            if (peer.Type == EDeviceType.EDTCloudMeetingRoom || peer.Type == EDeviceType.EDTGalvelio)
			{
				info.id = peer.Number + "@CONFNO";
			}

			return info;
		}

		public DeviceInfo Peer
		{
			get{ return peer;}
			set{ peer = value;}
		}

		/// <summary>
		/// Picks the format by comparing with now: an earlier year shows year, month, day and time;
		/// an earlier month or a different day shows month, day and time; the same day shows only
		/// hours and minutes. The setter is empty, so assignments have no effect.
		/// </summary>
		public string ShowTime
        { 
			get
			{
				string showTime;
				DateTime nowDate = new DateTime(DateTime.Now.Ticks);
				DateTime callDate = new DateTime(date);

				if(nowDate.Year > callDate.Year)
				{
					showTime = string.Format("{0:yyyy-MM-dd HH:mm}", callDate);
				}
				else if(nowDate.Month > callDate.Month ||callDate.Day != nowDate.Day)
				{
					showTime = string.Format("{0:MM-dd HH:mm}", callDate);
				}
				else
				{
					showTime = string.Format("{0:HH:mm}", callDate);
				}

				return showTime;
			}
			set{}
		}

		public long Date
		{
			get{ return date;}
			set{ date = value;}
		}

		public Int32 Category
		{
			get{ return category;}
			set{ category = value;}
		}

		public BitmapImage Image
		{
			get{ return image;}
			set{ image = value;}
		}
		
		public BitmapImage FrameImage
		{
		 get{ return frameImage;}
			set{ frameImage = value;}
		}

        /// <summary>
        /// Inverse of deviceTypeToInt32: 0 maps to cloud meeting room, 1 to Galvelio, and any other
        /// value to unknown.
        /// </summary>
        private EDeviceType getDeviceType(Int32 type)
        {
            switch (type)
            {
                case 0:
                    return EDeviceType.EDTCloudMeetingRoom;
                case 1:
                    return EDeviceType.EDTGalvelio;
                default:
                    return EDeviceType.EDTUnknown;
            }
        }

        /// <summary>
        /// Unknown and any other type become -1, which getDeviceType reads back as unknown.
        /// </summary>
        private Int32 deviceTypeToInt32(EDeviceType type)
        {
            switch (type)
            {
                case EDeviceType.EDTCloudMeetingRoom:
                    return 0;
                case EDeviceType.EDTGalvelio:
                    return 1;
                default:
                    return -1;
            }

        }
    }
}
