/*
 * Static settings that choose the REST server host and the upgrade channel. ServerHost reads the
 * public static fields IsProductionEnv and mCustomerKey on each access, so changing either at
 * runtime changes the host returned next; UpgradeType depends on IsProductionEnv alone.
 */
using System;
using Newtonsoft.Json;
using log4net;
using System.Management;

namespace VellaLix.Module.RestAPI
{
	public sealed class GlobalDefs {
		public static bool IsProductionEnv = false; // 是否是正式生产环境，默认false
		public static string mCustomerKey= "torrera";
		private static string torreRaServerDevAddress = "dev.torrera.example"; // 开发及测试环境
		private static string TorreRaServerAddress = "cloud.torrera.example"; // 云视讯生产环境地址
		private static string MitaRoServerAddress = "mitaro.example";
		public static string MitaRoCustomizedName = "mitaro";
		public const int DEVTYPE_BRUCE = 7; // deviceType of room devices
		public const int DEVTYPE_TEXAS = 5; // deviceType of PC clients

		/// <summary>
		/// Outside production the dev address is returned whatever the key; in production a key
		/// equal to MitaRoCustomizedName selects MitaRoServerAddress, and any other key, including
		/// null, selects TorreRaServerAddress.
		/// </summary>
		public static string ServerHost
		{
			get {
				if (IsProductionEnv) {
					if (MitaRoCustomizedName.Equals(mCustomerKey))
					{
						return MitaRoServerAddress;
					} else {
						return TorreRaServerAddress;
					}
					
				} else {
					return torreRaServerDevAddress;
				}
			}
		}

		/// <summary>
		/// Yields "release" in production and "adhoc" otherwise.
		/// </summary>
		public static string UpgradeType
		{
			get
			{
				if (IsProductionEnv)
				{
					return "release";
				}
				else {
					return "adhoc";
				}
			}
		}
	}
}
