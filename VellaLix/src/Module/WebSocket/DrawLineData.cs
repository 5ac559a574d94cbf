using System;
using System.Collections.Generic;
using System.Windows;
using VellaLix.Utils.Common;

namespace VellaLix.Module.WebSocket
{
    public enum WhiteboardPageType
    {
        BLANK = 0
    }

    // a point of a line, relative to the page (0..1)
    public class WhiteboardPoint
    {
        public double x;
        public double y;
    }

    // a piece of a line drawn here: the first piece of a line carries "color,width" in c, the last one has e set
    public class DrawLineRequestData
    {
        public int type = (int)WhiteboardCommandType.DRAW_LINE;
        public string c;
        public WhiteboardPoint[] p;
        public bool e;

        public DrawLineRequestData(List<Point> pointList, bool isComplete, string color, int width)
        {
            p = new WhiteboardPoint[pointList.Count];
            for (int i = 0; i < pointList.Count; i++)
            {
                p[i] = new WhiteboardPoint();
                p[i].x = pointList[i].X;
                p[i].y = pointList[i].Y;
            }
            e = isComplete;
            c = String.IsNullOrEmpty(color) ? null : color + "," + width;
        }

        public string ToJsonString()
        {
            return JsonUtil.toJson(this);
        }
    }

    // a piece of a line as the server hands it on: id is the drawer's uid, seq the drawer's line number
    public class DrawLineResponseData
    {
        public int type;
        public string id;
        public int seq;
        public string c;
        public WhiteboardPoint[] p;
        public bool e;

        public bool IsLineEnd()
        {
            return e;
        }

        public bool IsColorAndWidthDefined(out string color, out int width)
        {
            color = string.Empty;
            width = 0;
            int split = String.IsNullOrEmpty(c) ? -1 : c.LastIndexOf(',');
            if (split < 0)
            {
                return false;
            }
            color = c.Substring(0, split);
            return int.TryParse(c.Substring(split + 1), out width);
        }
    }
}
