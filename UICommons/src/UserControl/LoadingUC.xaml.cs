/*
 * Code-behind for the loading overlay. All of its content comes from the XAML that
 * InitializeComponent loads.
 */
namespace UICommons.UserControl
{
    /// <summary>
    /// 测试/加载中的遮罩：image为转动的加载图标，image1为成功图标，test_desc为说明文字
    /// </summary>
    public partial class LoadingUC : System.Windows.Controls.UserControl
    {
        public LoadingUC()
        {
            InitializeComponent();
        }
    }
}
