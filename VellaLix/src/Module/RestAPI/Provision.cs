/*
 * Reads Windows hardware facts and turns them into a client media configuration. CPUSpec queries
 * WMI Win32_Processor once in its constructor. The two-argument Provision constructor then counts
 * monitors, sorts the CPU into a PCPerfSpec tier that lowers the CV frame rates and resolution,
 * and finally overrides fields for the given WinDeviceType. Field initializers run before either
 * constructor body, so both steps only overwrite declared defaults, and the parameterless
 * constructor keeps them all.
 */
using System.Collections.Generic;

using System.Windows.Forms;
using log4net;
using System.Management;
using VellaLix.Service.Types;



namespace VellaLix.Module.RestAPI
{
	public class CPUSpec {
		private static ILog log = LogManager.GetLogger(typeof(CPUSpec).Name);

		/// <summary>
		/// These defaults remain when the query fails or returns no rows, so callers then see
		/// "unknown" and zero counts.
		/// </summary>
		public string CPU_Name = "unknown";
		public int CPU_MaxClockSpeed = 0;
		public int CPU_NumberOfCores = 0;
		public int CPU_NumberOfLogicalProcessors = 0;

		public CPUSpec() {
			try {
				SelectQuery sq = new SelectQuery("select Name,MaxClockSpeed,NumberOfCores,NumberOfLogicalProcessors from Win32_Processor  ");
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(sq))
				using (ManagementObjectCollection moc = searcher.Get()) {
					// With several processor objects each pass overwrites the fields, so the
					// values come from the last one returned.
					foreach (ManagementObject mo in moc) {
						using (mo) {
							// A null property value or non-numeric text throws; the catch logs it,
							// fields set before the throw keep their new values and the rest keep
							// defaults.
							CPU_Name = mo.Properties["Name"].Value.ToString();
							CPU_MaxClockSpeed = int.Parse(mo.Properties["MaxClockSpeed"].Value.ToString());
							CPU_NumberOfCores = int.Parse(mo.Properties["NumberOfCores"].Value.ToString());
							CPU_NumberOfLogicalProcessors = int.Parse(mo.Properties["NumberOfLogicalProcessors"].Value.ToString());
						}
					}
				}
			} catch (System.Exception ex) {
				log.Error("Failed to get CPU spec:ex=" + ex.ToString());
			}
		}
	}

    public class Provision {
        private static ILog log = LogManager.GetLogger(typeof(RestAPI).Name);

        public string id = string.Empty;
        public string uri = "@DESK";
        public string displayName = "";
        public string softwareVersion = "";
        public string callMode = "AUDIO_VIDEO"; // AUDIO_ONLY, AUDIO_VIDEO, VIDEO_ONLY
        public bool enableOpus = true; // d0
        public bool enableDba = true; // d1
        public string layoutMode = "1+N"; // 2+N, 1+N, GALLERY
        public long deviceId = 0;
        public bool enableIce = false; // 暂不支持
        public string stunServer = "";
        public int iceRto = 500; // 默认0.5s
        public int iceRc = 5; // 默认5次
        public int iceRm = 16; // 默认16 * RTO
        public int screenNum = 1; // 默认1个屏幕
        public string deviceType = string.Empty;
        public int maxRecvVideo = 0;
        /// <summary>
        /// Both link limits default to 8192000, and no unit is fixed here.
        /// </summary>
        public long KEY_DBA_DOWN_LINK_LIMIT = 8192000;
        public long KEY_DBA_UP_LINK_LIMIT = 8192000;
        public int maxFrameRateTx = 30;
        public int maxFrameRateRx = 30;
        /// <summary>
        /// Resolutions are strings in width_height form, for example "1280_720".
        /// </summary>
        public string maxResolutionTx = "1280_720";
        public string maxResolutionRx = "1280_720";
        /// <summary>
        /// The H.265 limits default to 0 and empty strings, and neither constructor changes them.
        /// </summary>
        public int maxFrameRateTx265 = 0;
        public int maxFrameRateRx265 = 0;
        public string maxResolutionTx265 = "";
        public string maxResolutionRx265 = "";
        public string maxResolutionPvtxCapture = "1920_1080"; // 默认拓展屏和分享屏最大分辨率
        public int maxFrameRatePvtxCapture = 60; // 默认拓展屏和分享屏最大帧率
		public int maxFrameRateCVRx = 30;
		public int maxFrameRateCVTx = 30;
		public string maxResolutionCVRx = "1920_1080";
		public string maxResolutionCVTx = "1920_1080";
        public bool toggleCustomLayout = false; // 是否支持多屏组合

        public bool uiNeedRoster = false; // 看UI是否需要会控列表，DPS强制使用
        public int feccOri = 0; //ip摄像头的图像角度

        public string KEY_FORCE_MEDIA_REMOTE_ADDR = "";
        
        /// <summary>
        /// Both lists start empty rather than null, and no constructor here fills them.
        /// </summary>
        public List<string> encoderGroups = new List<string>(); // 编码器
        public List<string> encoderGroups265 = new List<string>(); // h265编码器
        public string RemoteSDKConfig = "{}"; // OC接口私有字段

        public string SocksProxyIp = "";
        public int SocksProxyPort = 8888;
        public string SocksProxyUserName = "";
        public string SocksProxyPassword = "";

        public bool enableThumb360p = false;
        public string matrixApplicationServer = "";

        public bool enableFaceDetect = false; // 是否支持AI人脸检测
		public string securityKey = "";

        public Provision() {

        }

		public enum PCPerfSpec { VeryLowSpec, LowSpec, NormalSpec, HighSpec }
		
		/// <summary>
		/// Device-type branches change the main Tx and Rx limits but never the CV fields, so the
		/// CPU tier's CV values survive. A type matching no branch leaves deviceType empty and
		/// maxRecvVideo 0.
		/// </summary>
		public Provision(WinDeviceType type, CPUSpec cpuSpec) { // 构造函数动态计算和传递部分配置
			updateScreenCount();

			// NormalSpec has no case, so CV stays at 30 fps and 1920_1080; VeryLowSpec also cuts
			// CV transmit to 1280_720 while CV receive stays 1920_1080.
			switch (GetPCSpec(cpuSpec))
			{
				case PCPerfSpec.VeryLowSpec:
					maxFrameRateCVRx = 15;
					maxFrameRateCVTx = 15;
					maxResolutionCVTx = "1280_720";
					break;
				case PCPerfSpec.LowSpec:
					maxFrameRateCVRx = 15;
					maxFrameRateCVTx = 15;
					break;
			}

            // Only this branch raises the main send and receive limits, to 60 fps at 1920_1080,
            // and sets feccOri.
            if (type == WinDeviceType.BRUCE) // 壁纸机
			{
				maxFrameRateTx = 60;
				maxFrameRateRx = 60;
				maxResolutionTx = "1920_1080";
				maxResolutionRx = "1920_1080";

				deviceType = "BRUCE";
				maxRecvVideo = 18;
				displayName = "BRUCE";
				feccOri = 22; // 旋转90度
				enableIce = false;
				toggleCustomLayout = true;
				uiNeedRoster = true;
			} else if (type == WinDeviceType.PC_CLIENT) // 视讯桌面
			{
				deviceType = "DESK";
				maxRecvVideo = 8; // 视讯桌面2+N最大接收人数
				toggleCustomLayout = true;
				uiNeedRoster = true;
			} else if (type == WinDeviceType.DISPATCHER_CLIENT) // 调度席
			{
				deviceType = "DESK";
				maxRecvVideo = 9; // 调度席
				toggleCustomLayout = true;
				uiNeedRoster = true;
			} else if (type == WinDeviceType.APPSDK) // AppSDK
			{
				deviceType = "DESK";
				maxRecvVideo = 10;
				toggleCustomLayout = false;
				uiNeedRoster = false;
			}
		}
		public void updateScreenCount() {
			Screen[] screens = System.Windows.Forms.Screen.AllScreens;
			// If no array comes back the previous screenNum is kept, which is 1 when called from
			// the constructor.
			if (screens != null) {
				screenNum = screens.Length; // 更新屏幕数
			}
		}

		// 根据超低/低/普通/高配 制定码率配置
		private PCPerfSpec GetPCSpec(CPUSpec cpuSpec) { // 缺少GPU情况难以作出判断？
			string upperCaseName = cpuSpec.CPU_Name.ToUpper();
			bool isIntel = upperCaseName.Contains("INTEL");

			// WMI reports MaxClockSpeed in MHz. Example: 2 logical processors at 2800 gives 5600,
			// below 6000, so VeryLowSpec; 4 at 1500 gives 6000, below 6400, so LowSpec; 8 at 2400
			// gives 19200, so NormalSpec. HighSpec is never returned.
			uint clockTimesCore = (uint)(cpuSpec.CPU_NumberOfLogicalProcessors * cpuSpec.CPU_MaxClockSpeed);

			// If the WMI query failed, both counts are 0, the product is 0 and the result is
			// VeryLowSpec.
			if (cpuSpec.CPU_NumberOfLogicalProcessors < 4) {
				if (clockTimesCore < 6000)
					return PCPerfSpec.VeryLowSpec; // 双核单线程机型，双核单线程无法完成显卡驱动软加速
				else
					return PCPerfSpec.LowSpec; // 双I5/N双核主频推测，报HD620显卡配置警告
			} else {
				if (clockTimesCore < 6400)
					return PCPerfSpec.LowSpec; // 四核主频不高，CPU时钟频率*核数乘积低于6400
				else
					return PCPerfSpec.NormalSpec; // 四核主频较高CPU
			}
		}


	}
}
