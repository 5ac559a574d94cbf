/*
 * Lets the signed-in user change their password. Each password box is checked when it loses focus,
 * and the result is kept in one of three flags. The Yes button sends the change to the service
 * only when all three flags are true. The current password is compared with AppUIState's login
 * password. The new password is checked against a length range, plus a letters-and-digits rule in
 * enhancement mode, and the confirmation must equal the new password. Flags start false and only a
 * LostFocus handler sets them, so a box the user never leaves counts as invalid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VellaLix.Service;
using FenmeVex.ViewModel;
using FenmeVex.View.Utils;

namespace FenmeVex.View
{
    /// <summary>
    /// ChangePasswordWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ChangePasswordWindow : Window
    {
        /// <summary>
        /// Becomes true only after tbCurrentPassword loses focus holding exactly AppUIState's
        /// LoginPassword; Yes_Button_Click reads it.
        /// </summary>
        private Boolean mCurrentPasswordCorrect = false;
        private Boolean mNewPasswordCorrect = false;
        /// <summary>
        /// Also recomputed when the new-password box loses focus, so editing the new password after
        /// confirming it clears the match.
        /// </summary>
        private Boolean mNewPasswordEnsureCorrect = false;
        private Boolean mIsPasswordEnahncementMode = false;

        public ChangePasswordWindow()
        {
            InitializeComponent();
            this.DataContext = DataManager.GetInstance();

            if (AppUIState.getIntance().CustomerizedKey.Equals(AppUIState.getIntance().RENREDEXCustomizedName))
            {
                mIsPasswordEnahncementMode = true;
            }

            // Clears the password properties on the shared DataManager instance, so values set
            // during an earlier opening of this window are not kept.
            DataManager.GetInstance().CurrentPassword = string.Empty;
            DataManager.GetInstance().NewPassword = string.Empty;
            DataManager.GetInstance().NewPasswordEnsure = string.Empty;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Sets the main window's shadow back to 1.0 only when AppUIState reports the main
            // window open.
            if (AppUIState.getIntance().mIsMainwindowOpen)
                AppUIState.getIntance().SetMainWindowShadow(1.0);
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Yes_Button_Click(object sender, RoutedEventArgs e)
        {
            // The service receives the current and new passwords plus two empty strings, and then
            // the window closes.
            if (mCurrentPasswordCorrect == true && mNewPasswordCorrect == true && mNewPasswordEnsureCorrect == true)
            {
                GalvelioServiceFactory.getGalvelioService().restModifyPassword(tbCurrentPassword.Password, tbNewPassword.Password, "", "");

                Close();
            }


            // Each false flag reveals its own hint, so one click shows every field that is still
            // invalid.
            if (mCurrentPasswordCorrect == false)
            {
                currentPasswordHint.Visibility = Visibility.Visible;
            }
            if (mNewPasswordCorrect == false)
            {
                newPasswdHint.Visibility = Visibility.Visible;
            }
            if (mNewPasswordEnsureCorrect == false)
            {
                newPasswdEnsureHint.Visibility = Visibility.Visible;
            }
        }

        private void BtnMainClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void tbCurrentPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            string currentPasswd = AppUIState.getIntance().LoginPassword;
            string inputPasswd = tbCurrentPassword.Password;

            // Plain ordinal string comparison: case and trailing spaces count, so Abc does not
            // match abc.
            if (currentPasswd != inputPasswd)
            {
                mCurrentPasswordCorrect = false;
                currentPasswordHint.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                mCurrentPasswordCorrect = true;
                currentPasswordHint.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes only when all three patterns match: the whole text is ASCII letters and digits,
        /// with at least one letter and one digit. Example: abc12345 passes, abcdefgh fails for
        /// lack of a digit, and abc_1234 fails on the underscore. An empty string fails the letter
        /// test.
        /// </summary>
        private bool PasswordEnhancementCheck(string txt)
        {
            string AVOID_PASSWD_WORD_REG_EXP = @"^[a-zA-Z0-9]*$";
            string ALPHABET_PASSWD_WORD_REG_EXP = @"[a-zA-Z]";
            string NUMBER_PASSWD_WORD_REG_EXP = @"[0-9]";
            bool isPassed = true;

            isPassed &= System.Text.RegularExpressions.Regex.IsMatch(txt, AVOID_PASSWD_WORD_REG_EXP);
            isPassed &= System.Text.RegularExpressions.Regex.IsMatch(txt, ALPHABET_PASSWD_WORD_REG_EXP);
            isPassed &= System.Text.RegularExpressions.Regex.IsMatch(txt, NUMBER_PASSWD_WORD_REG_EXP);

            return isPassed;
        }

        private void tbNewPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            int passwdLength = tbNewPassword.Password.Length;
            // Only the flag is updated here; the confirmation hint changes on its own LostFocus or
            // on the Yes click.
            mNewPasswordEnsureCorrect = (tbNewPassword.Password == tbNewPasswordEnsure.Password);

            if (AppUIState.getIntance().PasswordEnhancementMode)
            {
                // Enhancement mode needs 8 to 16 characters and the letters-and-digits rule; the
                // 7-character abc1234 fails on length alone.
                if ((passwdLength < 8 || passwdLength > 16) || !PasswordEnhancementCheck(tbNewPassword.Password))
                {
                    mNewPasswordCorrect = false;
                    newPasswdHint.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    mNewPasswordCorrect = true;
                    newPasswdHint.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Otherwise only length counts: 6 to 16 characters of any kind, so abcdef passes
                // and any 17-character entry fails.
                if (passwdLength < 6 || passwdLength > 16)
                {
                    mNewPasswordCorrect = false;
                    newPasswdHint.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    mNewPasswordCorrect = true;
                    newPasswdHint.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void tbNewPasswordEnsure_LostFocus(object sender, RoutedEventArgs e)
        {
            // An exact comparison, so an empty confirmation matches an empty new password; the
            // new-password length check still rejects that case.
            if (tbNewPassword.Password != tbNewPasswordEnsure.Password)
            {
                mNewPasswordEnsureCorrect = false;
                newPasswdEnsureHint.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                mNewPasswordEnsureCorrect = true;
                newPasswdEnsureHint.Visibility = Visibility.Collapsed;
            }
        }
    }
}
