/*
 * A contact or device record compared by value. The three constructors differ in input handling.
 * The first also replaces every null string with empty and leaves NeedPassword false. The second and
 * third replace every null string with empty, and the third also derives the device type from a
 * text tag. Equals and GetHashCode use all seven fields and call methods on each string, so every
 * string field must be non-null when they run.
 */
using System;

namespace FenmeVex.ViewModel
{
    public class DeviceInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Number { get; set; }
        public string PortrailUrl { get; set; }

        public bool NeedPassword { get; set; }

        public string Password { get; set; }// 特定对端密码

        public EDeviceType Type { get; set; }

        /// <summary>
        /// Every null string is replaced with empty here, and NeedPassword is always false.
        /// </summary>
        public DeviceInfo(string id, string displayName, string number, string url, EDeviceType type, string password)
        {
            Id = id == null ? string.Empty : id;
            DisplayName = displayName == null ? string.Empty : displayName;
            Number = number == null ? string.Empty : number;
            PortrailUrl = url == null ? string.Empty : url;
            Type = type;
            Password = password == null ? string.Empty : password;
            NeedPassword = false;
        }

        public DeviceInfo(string id, string displayName, string number, string url, EDeviceType type, string password, bool needPassword)
        {
            Id = id == null ? string.Empty : id;
            DisplayName = displayName == null ? string.Empty : displayName;
            Number = number == null ? string.Empty : number;
            PortrailUrl = url == null ? string.Empty : url;
            Type = type;
            Password = password == null ? string.Empty : password;
            NeedPassword = needPassword;
        }

        /// <summary>
        /// Matches the tag exactly and case-sensitively: "CONFERENCE" maps to the cloud meeting
        /// room type, and "H323", "APP", "GALVELIO", "BRUCE" and "TVBOX" map to their matching types.
        /// Anything else, including null or lowercase text, stays EDTUnknown.
        /// </summary>
        public DeviceInfo(string id, string displayName, string number, string url, string numberType, string password, bool needPassword)
        {
            Id = id == null ? string.Empty : id;
            DisplayName = displayName == null ? string.Empty : displayName;
            Number = number == null ? string.Empty : number;
            PortrailUrl = url == null ? string.Empty : url;
            Password = password == null ? string.Empty : password;
            NeedPassword = needPassword;
            Type = EDeviceType.EDTUnknown;
            if ("CONFERENCE".Equals(numberType))
                Type = EDeviceType.EDTCloudMeetingRoom;
            else if ("H323".Equals(numberType))
                Type = EDeviceType.EDTH323;
            else if ("APP".Equals(numberType))
                Type = EDeviceType.EDTAPP;
            else if ("GALVELIO".Equals(numberType))
                Type = EDeviceType.EDTGalvelio;
            else if ("BRUCE".Equals(numberType))
                Type = EDeviceType.EDTBRUCE;
            else if ("TVBOX".Equals(numberType))
                Type = EDeviceType.EDTTVBOX;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            DeviceInfo objToCompare = obj as DeviceInfo;
            if (objToCompare == null)
            {
                return false;
            }

            // String comparisons here are ordinal and case-sensitive.
            return this.Id.Equals(objToCompare.Id) &&
                    this.DisplayName.Equals(objToCompare.DisplayName) &&
                    this.Number.Equals(objToCompare.Number) &&
                    this.PortrailUrl.Equals(objToCompare.PortrailUrl) &&
                    this.Type == objToCompare.Type &&
                    this.Password.Equals(objToCompare.Password) &&
                    this.NeedPassword == objToCompare.NeedPassword;
        }

        /// <summary>
        /// The copy goes through the null-replacing constructor, so it never holds null strings.
        /// </summary>
        public DeviceInfo Clone()
        {
            return new DeviceInfo(Id, DisplayName, Number, PortrailUrl, Type, Password, NeedPassword);
        }

        /// <summary>
        /// XORs the same fields that Equals compares, so equal instances hash alike. The properties
        /// are settable, so changing one after an instance is added to a hash-based collection
        /// stops it being found there.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode() ^
                    this.DisplayName.GetHashCode() ^
                    this.Number.GetHashCode() ^
                    this.PortrailUrl.GetHashCode() ^
                    (int)this.Type ^
                    this.Password.GetHashCode() ^
                    (this.NeedPassword == true ? 1 : 0);
        }
    }
}
