/*
 * Reads the computer's manufacturer, model and BIOS serial number through WMI queries. Every
 * public getter goes through queryWmi, which turns any failure into a logged warning and an empty
 * string. Callers therefore get "" both when the query fails and when no instance has the
 * property.
 */
using System;
using System.Management;
using log4net;

namespace VellaLix.Utils.Common
{
    public class SysInfoUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SysInfoUtil).Name);

        public static string getManufacturer()
        {
            return queryWmi("Win32_ComputerSystem", "Manufacturer");
        }

        public static string getModel()
        {
            return queryWmi("Win32_ComputerSystem", "Model");
        }

        public static string getModelName()
        {
            // Trim drops the joining space when one part is empty. For example, "" and "X1" give
            // "X1", and two empty parts give "".
            return (getManufacturer() + " " + getModel()).Trim();
        }

        public static string getSystemSerial()
        {
            return queryWmi("Win32_BIOS", "SerialNumber");
        }

        private static string queryWmi(string className, string property)
        {
            try
            {
                return wmiValue(className, property);
            }
            catch (Exception e)
            {
                log.Warn("failed to query " + className + "." + property + ": " + e.Message);
                return string.Empty;
            }
        }

        private static string wmiValue(string className, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + className))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    object value = item[property];
                    // Instances whose property is null are skipped, and the first non-null value
                    // wins, trimmed. When there is none, the loop ends and "" is returned.
                    if (value != null)
                    {
                        return value.ToString().Trim();
                    }
                }
            }
            return string.Empty;
        }
    }
}
