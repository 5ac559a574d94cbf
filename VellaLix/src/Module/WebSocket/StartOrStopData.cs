/*
 * Data contract for a whiteboard start/stop command, where a non-null url means start and a null
 * url means stop. The initializers set type to START_STOP and fill either form. GetSize reads the
 * whiteboard width and height from prop, written as "WxH".
 */
using System.Runtime.Serialization;

namespace VellaLix.Module.WebSocket
{
    [DataContract]
    public class StartOrStopData
    {
        [DataMember(IsRequired = false)]
        public int type { get; set; }

        /// <summary>
        /// Declared as object, and IsStart tests only for null, so any deserialized url value
        /// counts as a start command.
        /// </summary>
        [DataMember(IsRequired = false)]
        public object url { get; set; }

        [DataMember(IsRequired = false)]
        public int media { get; set; }

        [DataMember(IsRequired = false)]
        public string prop { get; set; }

        public bool IsStart()
        {
            bool bRet = false;

            if (url != null)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// prop is set to "", so GetSize on this object returns the 1280x720 default and false.
        /// </summary>
        public void InitializeAsStartData(string targetUrl, int mediaType)
        {
            type = (int)WhiteboardCommandType.START_STOP;
            url = targetUrl;
            media = mediaType;
            prop = "";
        }

        public void InitializeAsStartData(string targetUrl, int mediaType, string detailProp)
        {
            type = (int)WhiteboardCommandType.START_STOP;
            url = targetUrl;
            media = mediaType;
            prop = detailProp;
        }

        /// <summary>
        /// Only type and url are reset; media and prop keep any earlier values.
        /// </summary>
        public void InitializeAsStopData()
        {
            type = (int)WhiteboardCommandType.START_STOP;
            url = null;
        }

        // 55520面白板忙线隐藏OR繁忙处理:解析使用prop获取白板侧长宽
        // 解析失败或后续其他页面走到此处入参为null,需要默认返回1280 x 720
        public bool GetSize(out int width, out int height)
        {
            // Returns true only when both of the first two 'x'-separated parts parse as integers.
            // Example: "3x4x5" gives 3 and 4 and returns true, while "1280x" fails on the empty
            // second part and returns false with 1280x720.
            bool bRet = false;

            width  = 1280;
            height = 720;

            if (!string.IsNullOrEmpty(prop))
            {
                string[] slist = prop.Split('x');
                if (slist.Length >= 2)
                {
                    int w, h;
                    if (int.TryParse(slist[0], out w) && int.TryParse(slist[1], out h))
                    {
                        width  = w;
                        height = h;
                        bRet = true;
                    }
                }
            }

            return bRet;
        }
    }
}
