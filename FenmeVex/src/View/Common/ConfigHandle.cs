/*
 * Static helpers for per-user debug config files in the user profile folder. The AEC pair writes
 * aelog.config with fixed content or removes it. CheckCommonDebugConfigFile reads nemoDebug.config
 * as JSON into CommonDebugConfig, hands any enabled TCP or UDP proxy settings to the service, and
 * stores the parsed object in AppUIState.
 */
using log4net;
using FenmeVex.ViewModel;
using VellaLix.Service;
using VellaLix.Utils.Common;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace FenmeVex.View.Common
{
    class ConfigHandle
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static void CreateAecDebugConfigFile()
        {
            string cfgPath = Environment.ExpandEnvironmentVariables("%USERPROFILE%") + @"\aelog.config";
            string cfgContent = "Enabled 1\nDumpMask 3\nAll 3\n";
            // Overwrites any existing file on each call.
            File.WriteAllText(cfgPath, cfgContent, Encoding.Default);
        }
        public static void DeleteAecDebugConfigFile()
        {
            string cfgPath = Environment.ExpandEnvironmentVariables("%USERPROFILE%") + @"\aelog.config";
            // A missing file is simply left alone.
            if (File.Exists(cfgPath))
                File.Delete(cfgPath);
        }

        public static void CheckCommonDebugConfigFile()
        {
            string cfgFilePath = Environment.ExpandEnvironmentVariables("%USERPROFILE%") + @"\nemoDebug.config";

            // Any failure (unreadable file, bad JSON, a proxy call throwing) is logged at Debug
            // and swallowed. A web proxy already set stays in effect, and CommonDebugConfig is
            // then not stored.
            try
            {
                if (File.Exists(cfgFilePath))
                {
                    string cfgContent = File.ReadAllText(cfgFilePath, Encoding.UTF8);
                    log.Debug("common debug file cfgContent:　" + cfgContent);
                    CommonDebugConfig commonDebugConfig = (CommonDebugConfig)JsonUtil.toObject(cfgContent, typeof(CommonDebugConfig));
                    if (commonDebugConfig != null)
                    {
                        // A proxy is applied only when its section exists, is enabled and has a
                        // non-empty host.
                        if (commonDebugConfig.tcpProxyConfig != null && commonDebugConfig.tcpProxyConfig.enable && commonDebugConfig.tcpProxyConfig.host != null && commonDebugConfig.tcpProxyConfig.host.Length > 0)
                        {
                            GalvelioServiceFactory.getGalvelioService().setWebProxy(commonDebugConfig.tcpProxyConfig.host, commonDebugConfig.tcpProxyConfig.port, 1024);
                        }
                        if (commonDebugConfig.udpProxyConfig != null && commonDebugConfig.udpProxyConfig.enable && commonDebugConfig.udpProxyConfig.host != null && commonDebugConfig.udpProxyConfig.host.Length > 0)
                        {
                            GalvelioServiceFactory.getGalvelioService().setMediaProxy(commonDebugConfig.udpProxyConfig.host, commonDebugConfig.udpProxyConfig.port);
                        }
                        // The config is stored even when no proxy section was applied.
                        AppUIState.getIntance().CommonDebugConfig = commonDebugConfig;
                    }
                }
            }catch(Exception ex)
            {
                log.Debug("common debug file error:　" + ex.ToString());
            }
        }
    }
}
