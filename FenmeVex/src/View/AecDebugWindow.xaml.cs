/*
 * Turns a debug configuration file, aelog.config in the user's profile folder, on or off. On
 * opening, the checkbox shows whether the file exists. Confirming writes the fixed three-line
 * content when the box is checked, or deletes the file when it is unchecked, and then closes the
 * window. The path button opens the profile folder in Explorer so the file can be inspected.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace FenmeVex.View
{
    /// <summary>
    /// AecDebugWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AecDebugWindow : Window
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(AecDebugWindow).Name);
        /// <summary>
        /// Expanded once when the type loads; the same value is shown in the window, used to build
        /// the file path and passed to Explorer.
        /// </summary>
        private static string USERPROFILE_PATH = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
        private static string AEC_FILE_PATH = USERPROFILE_PATH + "\\aelog.config";
        private static string AEC_FILE_CONTEXT = "Enabled 1\nDumpMask 3\nAll 3\n";

        private bool? isDebugChecked = false;

        public AecDebugWindow()
        {
            this.InitializeComponent();
            // The checkbox state comes only from whether the file exists, not from what the file
            // contains.
            cbDebug.IsChecked = IsAecDebugFileExist();
            tbUserPrifile.Text = USERPROFILE_PATH;
        }

        private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            log.Debug("debug switch is :" + cbDebug.IsChecked.Value.ToString());
            // Reading .Value assumes the checkbox never reports null, meaning it is not used in
            // its three-state mode.
            if (cbDebug.IsChecked.Value)
                WriteConfigurationFile();
            else
                DeleteConfigurationFile();
            this.Close();
        }

        private Boolean IsAecDebugFileExist()
        {
            if (File.Exists(AEC_FILE_PATH))
                return true;
            else
                return false;
        }

        private void WriteConfigurationFile()
        {
            System.IO.File.WriteAllText(AEC_FILE_PATH, AEC_FILE_CONTEXT, Encoding.Default);//创建或打开文件；写入文件，若文件存在则自动清空文件内容；关闭文件，例如，将一个字符串写入新文件。
        }

        private void DeleteConfigurationFile()
        {
            if (File.Exists(AEC_FILE_PATH))
                File.Delete(AEC_FILE_PATH);
        }

        private void PathButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens Explorer at the profile folder, where the written configuration file lives.
            System.Diagnostics.Process.Start("Explorer.exe", USERPROFILE_PATH);
        }
    }
}
