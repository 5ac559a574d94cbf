using System.Windows.Controls;

namespace UICommons
{
    /// <summary>
    /// 工具栏等处使用的普通按钮
    /// </summary>
    public class CommonButton : Button
    {
    }
}
