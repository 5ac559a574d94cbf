/*
 * Code-behind for the outgoing-call waiting window; it only loads its XAML.
 */
using System.Windows;

namespace FenmeVex.View.CallWindows
{
    /// <summary>
    /// 呼出时的等待窗口：显示被叫的名字和号码，可挂断
    /// </summary>
    public partial class CallingWindow : Window
    {
        public CallingWindow()
        {
            InitializeComponent();
        }
    }
}
