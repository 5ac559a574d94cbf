namespace VellaLix.Service.Types
{
    public class StatisticsInfo
    {
        public MediaInfo people;
        public MediaInfo content;
        public NetworkInfo networkInfo;

        public class VideoRxInfo
        {
            public string codecType;
            public string disName;
            public int actBw;
            public int frameRate;
            public string resolution;
            public string participantId;
        }

        public class VideoTxInfo
        {
            public string codecType; // VideoCodecType	RW 视频的编码类型
            public int actBw; // Number	RW 视频的发送带宽
            public int frameRate; // Number	RW 视频的发送帧率
            public string resolution; // String	RW 视频的分辨率
        }

        public class AudioInfo
        {
            public string codecType; // AudioCodecType	RW 音频的编码类型
            public string disName;
            public int actBw; // Number	RW 音频的发送带宽
        }

        public class MediaInfo
        {
            public AudioInfo[] audioRxInfo;
            public AudioInfo[] audioTxInfo;
            public VideoRxInfo[] videoRxInfo;
            public VideoTxInfo[] videoTxInfo;
        }

        public class NetworkInfo
        {
            public int rtt; // Number	RO 端到端的延时
            public int rxDetectBw; // Number	RO 探测短少的带宽
            public int rxJitter; // Number	RO 流的到达抖动
            public int rxLost; // Number	RO 流的接受丢包率
            public int txDetectBw; // Number	RO 探测短少的带宽
            public int txJitter; // Number	RO 流的到达抖动
            public int txLost; // Number	RO 流的发送丢包率
        }
    }
}
