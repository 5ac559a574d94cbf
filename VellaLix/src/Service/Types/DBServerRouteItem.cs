/*
 * Pairs a location with a site code; both start null.
 */
using System;

namespace VellaLix.Service.Types
{
    public class DBServerRouteItem
    {
        public String mLocation;

        public String mSiteCode;
    }
}
