using System.Windows.Controls.Primitives;

namespace UICommons
{
    /// <summary>
    /// 工具栏等处使用的开关按钮
    /// </summary>
    public class CommonToggle : ToggleButton
    {
    }
}
