/*
 * Data contracts for a page list message: a type, a count-like field c, and an array of pages,
 * each with url, media and a prop string. GetSize derives a width and height from the first usable
 * page's prop.
 */
using System.Runtime.Serialization;

namespace VellaLix.Module.WebSocket
{
    [DataContract]
    public class PageListData
    {
        [DataMember(IsRequired = false)]
        public int type { get; set; }
        [DataMember(IsRequired = false)]
        public Page[] p { get; set; }
        [DataMember(IsRequired = false)]
        public int c { get; set; }

        /// <summary>
        /// Starts from 1280x720 and takes the first page whose prop splits on 'x' into two or more
        /// parts. Example: "1920x1080" gives 1920 and 1080. The loop stops at that page even when
        /// parsing fails, so "abcx720" leaves 1280x720. Pages with an empty prop, or a prop without
        /// 'x', are skipped.
        /// </summary>
        public void GetSize(out int width, out int height)
        {
            width  = 1280;
            height = 720;

            if (p != null)
            {
                foreach (Page page in p)
                {
                    if (!string.IsNullOrEmpty(page.prop))
                    {
                        string[] slist = page.prop.Split('x');
                        if (slist.Length >= 2)
                        {
                            int w, h;
                            if (int.TryParse(slist[0], out w) && int.TryParse(slist[1], out h))
                            {
                                width  = w;
                                height = h;
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    [DataContract]
    public class Page
    {
        [DataMember(IsRequired = false)]
        public string url { get; set; }

        [DataMember(IsRequired = false)]
        public int media { get; set; }

        [DataMember(IsRequired = false)]
        public string prop { get; set; }
    }
}
