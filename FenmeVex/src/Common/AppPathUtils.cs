/*
 * Computes the per-user data folder as the roaming ApplicationData folder plus the entry
 * assembly's company and the entry assembly's name, and returns that folder or its portrait and
 * log subfolders. The base string is built once by the static field initializer, and every getter
 * reuses it. No directory is created; the results are only paths joined with backslashes.
 */
using System;
using System.Reflection;
using System.Resources;

namespace FenmeVex.Common
{
    public class AppPathUtils
    {
        private const string DevPostfix = "Dev";

        /// <summary>
        /// Built once on first use of the class; an exception here turns every later use of the
        /// class into a TypeInitializationException.
        /// </summary>
        private static string gUserAppDataPath = GetUserAppDataPath();// 用户数据目录

        private const string portraitPath = "portrait";

        private const string logPath = "log";

        /// <summary>
        /// 获取用户数据目录
        /// </summary>
        /// <returns></returns>
        private static string GetUserAppDataPath()
        {
            string strUserAppDataPath = string.Empty;
            Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            Type aType = typeof(System.Reflection.AssemblyCompanyAttribute);
            object[] custAttributes = asm.GetCustomAttributes(aType, false);
            // Requires an AssemblyCompanyAttribute on the entry assembly; with none, index 0 is
            // out of range.
            System.Reflection.AssemblyCompanyAttribute aTypeAttribute = (System.Reflection.AssemblyCompanyAttribute)custAttributes[0];
            strUserAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);// 获取Application Data的目录
            strUserAppDataPath = strUserAppDataPath + @"\" + aTypeAttribute.Company;
            strUserAppDataPath = strUserAppDataPath + @"\" + asm.GetName().Name.ToString();
            return strUserAppDataPath;
        }

        /// <summary>
        /// 获取App数据目录
        /// </summary>
        /// <returns></returns>
        public static string GetAppDataPath()
        {
            return gUserAppDataPath;
        }

        /// <summary>
        /// 获取头像目录
        /// </summary>
        /// <returns></returns>
        public static string GetPortraitDir()
        {
            return gUserAppDataPath + @"\" + portraitPath;
        }

        /// <summary>
        /// 获取日志目录
        /// </summary>
        /// <returns></returns>
        public static string GetLogDir()
        {
            // For example <ApplicationData>\<Company>\<AssemblyName>\log.
            return gUserAppDataPath + @"\" + logPath;
        }

    }
}
