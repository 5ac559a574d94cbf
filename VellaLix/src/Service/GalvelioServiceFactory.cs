/*
 * Creates the single shared service object and keeps it in a static field, so later code can fetch
 * it with getGalvelioService instead of passing it around.
 */
using System;
using VellaLix.Service.Types;

namespace VellaLix.Service
{
    public class GalvelioServiceFactory
    {
        static IGalvelioService gGalvelioService = null;

        /// <summary>
        /// Each call builds a new GalvelioServiceImpl and replaces the stored one, so
        /// getGalvelioService returns the most recently created instance.
        /// </summary>
        public static IGalvelioService createGalvelioService(IGalvelioServiceObserver galvelioObServer, String appDataPath, bool bDevEnv, WinDeviceType deviceType, int maxRecvVideoStreams = 0)
        {
            GalvelioServiceImpl tmpService = new GalvelioServiceImpl(galvelioObServer, appDataPath, bDevEnv, deviceType, maxRecvVideoStreams);
            gGalvelioService = tmpService;
            return tmpService;
        }

        /// <summary>
        /// Returns null until createGalvelioService has run once.
        /// </summary>
        public static IGalvelioService getGalvelioService()
        {
            return gGalvelioService;
        }

    }
}
