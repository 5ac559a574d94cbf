using System.Windows;
using System.Windows.Forms;

namespace FenmeVex.View
{
    public enum CommandType
    {
        Mouse,// 鼠标
        Pencil,// 画笔
        Highlighter,// 荧光笔
        Eraser,// 橡皮擦
        Clear// 清空
    }
}
