/*
 * Maps keys to site codes the user selected. The dictionary starts empty, not null, and compares
 * keys by ordinal, case-sensitive string equality.
 */
using System;
using System.Collections.Generic;

namespace VellaLix.Service.Types
{
    public class DBServerRouteConfig
    {
        public Dictionary<String, String> mUserSelectedSiteCode = new Dictionary<String, String>();
    }
}
