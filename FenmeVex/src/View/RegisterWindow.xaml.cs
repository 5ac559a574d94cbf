/*
 * Drives a multi-step account registration and password-reset flow whose form fields bind to the
 * shared DataManager instance. Visibility switches between four step panels. The button handlers
 * here only validate input and show or hide error hints, while the onRest callbacks move to the
 * next panel when a REST result of NoError arrives. SetForgotStatus switches the window into reset
 * mode and stores the flag that onRestChangedPasswordResult later reads to choose between closing
 * and moving on. Closing the window clears the shared registration fields and tells AppUIState the
 * window is gone.
 */
using FenmeVex.View.Utils;
using FenmeVex.ViewModel;
using VellaLix.Module.RestAPI;
using System;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace FenmeVex.View
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow(bool isForgot = false)
        {
            InitializeComponent();
            // Binds to the DataManager singleton, so entered values outlive this window unless
            // Window_Closed clears them.
            this.DataContext = DataManager.GetInstance();
        }

        public void SetForgotStatus(bool isForgot = false)
        {
            // Stored on DataManager rather than in this window because onRestChangedPasswordResult
            // reads it from there.
            DataManager.GetInstance().IsForgotStat = isForgot;
            // Passing false only resets the flag; the title and buttons keep whatever state they
            // already have.
            if (isForgot)
            {
                tbRegisterTitle.Text = (string)Application.Current.FindResource("forgotPasswdTitle");
                this.Title = (string)Application.Current.FindResource("forgotPasswdTitle");
                this.ForgotPasswordVerifyBtn.Visibility = Visibility.Visible;
                this.ForgotPasswordInput.Visibility = Visibility.Visible;
                this.RegisterVerifyBtn.Visibility = Visibility.Hidden;
            }
        }

        #region REST API 请求结果响应
        public void onRestChangedPasswordResult(RestAPIResults result)
        {
            if (result == RestAPIResults.NoError)
            {
                // In reset mode a successful password change ends the flow; in register mode it
                // moves from step 2 to step 3.
                if(DataManager.GetInstance().IsForgotStat)
                {
                    this.Close();
                }
                else
                {
                    this.RegisterStep2.Visibility = Visibility.Hidden;
                    this.RegisterStep3.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
        }

        public void onRestGetVerificationCodeResult(RestAPIResults result)
        {
           if(result == RestAPIResults.NoError)
            {
                this.RegisterStep1.Visibility = Visibility.Hidden;
                this.RegisterStep2.Visibility = Visibility.Visible;
                // The resend countdown starts only after the server confirms a code was sent.
                DataManager.GetInstance().StartResendTimer();
            }
            else
            {
                // Known error codes pick a matching hint text; any other error shows the hint with
                // whatever text it already holds.
                if(result == RestAPIResults.E_403_2030_PhoneNumberError)
                {
                    this.tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBCellphoneInputErrorHint");
                }
                else if(result == RestAPIResults.E_403_2032_AlreadyRegistered)
                {
                    this.tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorAlreadyExistedHint");
                }
                else if(result == RestAPIResults.E_403_2033_PhoneNumberNull)
                {
                    this.tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorNumberNullHint");
                }
                else if (result == RestAPIResults.E_403_2035_MaxRequestTimes ||
                    result == RestAPIResults.E_403_4101_MaxRequestTimes)
                {
                    // Both max-request codes share one message.
                    this.tbCellphoneInputErrorHint.Text = (string)Application.Current.FindResource("TBVerificationCodeErrorMaxTimesHint");
                }
                this.tbCellphoneInputErrorHint.Visibility = Visibility.Visible;
            }
        }

        public void onRestVerifyVerificationCodeResult(RestAPIResults result)
        {
            if (result == RestAPIResults.NoError)
            {
                this.RegisterStep2.Visibility = Visibility.Hidden;
                this.RegisterStep3.Visibility = Visibility.Visible;
            }
            else
            {
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
        }

        public void onRestRegisterResult(RestAPIResults result)
        {
            // Only success advances; a failed registration leaves step 3 on screen with no hint.
            if (result == RestAPIResults.NoError)
            {
                this.RegisterStep3.Visibility = Visibility.Hidden;
                this.RegisterStep4.Visibility = Visibility.Visible;
            }
            else
            {
            }
        }
        #endregion

        #region Title bar events
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
           
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
              
        }
        #endregion

        #region events handler
        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // DataManager outlives this window, so every field is blanked here; otherwise the next
            // register or reset window would open with the old values.
            DataManager.GetInstance().RegisterAccount = String.Empty;
            DataManager.GetInstance().RegisterCellphone = String.Empty;
            DataManager.GetInstance().RegisterName = String.Empty;
            DataManager.GetInstance().RegisterPassword = String.Empty;
            DataManager.GetInstance().RegisterVerificationCode = String.Empty;
            DataManager.GetInstance().RegisterVerificationCodeHint = string.Empty;
            DataManager.GetInstance().ForgotPassword = String.Empty;

            AppUIState.getIntance().CloseRegisterWindow();
        }

        private void Step1NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // The pattern accepts one or more digits and nothing else: "12345" passes, while "" or
            // "123a" fails.
            bool res = Regex.IsMatch(tbRegisterCellphone.Text, @"^[0-9]\d*$");
            if (!res)
            {
                // This handler only shows or hides the hint; it makes no request itself.
                tbCellphoneInputErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbCellphoneInputErrorHint.Visibility = Visibility.Hidden;
            } 
        }

        private void Step2NextBtn_Click(object sender, RoutedEventArgs e)
        {
            bool res = Regex.IsMatch(tbRegisterVerificationCode.Text, @"^[0-9]\d*$");
            // The regex already rejects empty text, so the length test adds no extra case.
            if ((tbRegisterVerificationCode.Text.Length <= 0) || (!res))
            {
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Hidden;
            }
        }

        private void Step2PrevBtn_Click(object sender, RoutedEventArgs e)
        {
            RegisterStep1.Visibility = Visibility.Visible;
            // Collapsed removes step 2 from the layout, unlike the Hidden used by the REST
            // callbacks.
            RegisterStep2.Visibility = Visibility.Collapsed;
        }

        private void Step3NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // The name is rejected if it is empty or contains any of ; : , = - ( ) @ # * \ [ ] {
            // }, a tab or a line break, so "ab-c" fails because of the hyphen.
            if (Regex.IsMatch(tbRegisterName.Text, @"[\;\:\,\=\-\(\)\@\#*\\\r\n\t\]\[\}\{]+") || (tbRegisterName.Text.Length <= 0))
            {
                this.tbRegisterNameErrorHint.Visibility = Visibility.Visible;
            }
            else if (tbRegisterPassword.Text.Length < 6 || tbRegisterPassword.Text.Length > 16)
            {
                // The password must be 6 to 16 characters inclusive: 5 characters shows this hint
                // and 16 passes. The name hint is cleared because the name passed the first check.
                this.tbRegisterNameErrorHint.Visibility = Visibility.Hidden;
                this.tbRegisterPasswordErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbRegisterNameErrorHint.Visibility = Visibility.Hidden;
                tbRegisterPasswordErrorHint.Visibility = Visibility.Hidden;
            }
           
        }

        private void Step4NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty email is rejected. Any other text closes the window, which runs
            // Window_Closed and clears the shared fields.
            if (tbRegisterEmail.Text.Length <= 0)
            {
                tbRegisterEmailErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                tbRegisterEmailErrorHint.Visibility = Visibility.Hidden;
                Close();
            } 
        }

        private void ResetPasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure: a non-numeric code shows only
            // the code hint, and the new password is checked only after the code passes.
            bool res = Regex.IsMatch(tbRegisterVerificationCode.Text, @"^[0-9]\d*$");
            if ((tbRegisterVerificationCode.Text.Length <= 0) || (!res))
            {
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Visible;
            }
            else if(tbForgotPassword.Text.Length <= 0)
            {
                // The code hint is cleared because the code passed the check above.
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Hidden;
                this.tbResetPasswdInputErrorHint.Visibility = Visibility.Visible;
            }
            else
            {
                this.tbResetPasswdInputErrorHint.Visibility = Visibility.Hidden;
                this.tbVerificationCodeInputErrorHint.Visibility = Visibility.Hidden;
            }
        }
        #endregion
    }

}
