/*
 * Collects a four-digit PIN and a reason before a protected action runs. PromptManagerPin stores
 * the caller's callback and resets the keypad, and digit buttons fill _managerPinBuffer.
 * Verification starts automatically at the fourth digit or from the submit button. It checks the
 * PIN against admin employees from DatabaseService and, on the first match, hides the modal and
 * passes that employee and the trimmed reason to the callback. Hiding clears both the callback and
 * the buffer, so a cancelled prompt never invokes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class ManagerAuthModal : UserControl
    {
        /// <summary>
        /// Set on each prompt and cleared by HideModal, so only the most recent prompt's action can
        /// be run.
        /// </summary>
        private Action<Employee, string> _onManagerAuthorized;
        private string _managerPinBuffer = "";

        public ManagerAuthModal()
        {
            InitializeComponent();
        }

        public void PromptManagerPin(string actionTitle, string actionDetails, Action<Employee, string> onAuthorized, string defaultReason = "")
        {
            _onManagerAuthorized = onAuthorized;
            _managerPinBuffer = "";
            TxtManagerAuthTitle.Text = actionTitle ?? "Menejer Tasdig'i";
            TxtManagerAuthDesc.Text = actionDetails ?? "Ushbu amal uchun menejer ruxsati talab qilinadi.";
            TxtManagerAuthReason.Text = defaultReason ?? "";
            // Same four empty slots that UpdateManagerPinDisplay draws for an empty buffer.
            TxtManagerAuthPinStars.Text = "○ ○ ○ ○";
            TxtManagerAuthPinError.Text = "";
            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            _onManagerAuthorized = null;
            _managerPinBuffer = "";
        }

        private void BtnQuickAuthReason_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            // Tag takes priority over Content, so a button can show one label and insert different
            // reason text.
            string reason = btn.Tag != null ? btn.Tag.ToString() : btn.Content != null ? btn.Content.ToString() : "";
            TxtManagerAuthReason.Text = reason;
        }

        private void ManagerPinNum_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Digits beyond four are ignored. If verification stopped on a missing reason, the
            // buffer stays full until Clear, Back or a retry from the submit button.
            if (btn == null || _managerPinBuffer.Length >= 4) return;

            // Appends the button's Content text, so each digit button must carry its digit as
            // Content.
            _managerPinBuffer += btn.Content.ToString();
            UpdateManagerPinDisplay();

            if (_managerPinBuffer.Length == 4)
            {
                VerifyManagerPinAndSubmit();
            }
        }

        private void ManagerPinClear_Click(object sender, RoutedEventArgs e)
        {
            _managerPinBuffer = "";
            UpdateManagerPinDisplay();
            TxtManagerAuthPinError.Text = "";
        }

        private void ManagerPinBack_Click(object sender, RoutedEventArgs e)
        {
            if (_managerPinBuffer.Length > 0)
            {
                _managerPinBuffer = _managerPinBuffer.Substring(0, _managerPinBuffer.Length - 1);
                UpdateManagerPinDisplay();
                TxtManagerAuthPinError.Text = "";
            }
        }

        private void UpdateManagerPinDisplay()
        {
            int len = _managerPinBuffer.Length;
            string stars = "";
            // Always draws four slots filled from the left; for example, a buffer of length 2
            // gives "● ● ○ ○".
            for (int i = 0; i < 4; i++)
            {
                if (i > 0) stars += " ";
                stars += (i < len) ? "●" : "○";
            }
            TxtManagerAuthPinStars.Text = stars;
        }

        private void BtnCancelManagerAuth_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }

        private void BtnSubmitManagerAuth_Click(object sender, RoutedEventArgs e)
        {
            VerifyManagerPinAndSubmit();
        }

        private void VerifyManagerPinAndSubmit()
        {
            // The submit button reaches this with any buffer length, so a short PIN is rejected
            // here.
            if (string.IsNullOrEmpty(_managerPinBuffer) || _managerPinBuffer.Length != 4)
            {
                TxtManagerAuthPinError.Text = "4 xonali PIN-kodni to'liq kiriting!";
                return;
            }

            string reason = (TxtManagerAuthReason.Text ?? "").Trim();
            if (string.IsNullOrEmpty(reason))
            {
                TxtManagerAuthPinError.Text = "Iltimos, bekor qilish sababini tanlang yoki yozing!";
                return;
            }

            // Verify manager/admin PIN code
            List<Employee> employees = DatabaseService.GetAllEmployees();
            Employee verifiedManager = null;
            for (int i = 0; i < employees.Count; i++)
            {
                Employee emp = employees[i];
                // Only IsAdmin employees are checked, and the first one whose stored PIN and salt
                // verify is used.
                if (emp.IsAdmin)
                {
                    if (SecurityService.VerifyPin(_managerPinBuffer, emp.PinCode, emp.PinSalt))
                    {
                        verifiedManager = emp;
                        break;
                    }
                }
            }

            if (verifiedManager != null)
            {
                // Copied before HideModal, which nulls _onManagerAuthorized; without the copy the
                // callback would be lost.
                Action<Employee, string> handler = _onManagerAuthorized;
                HideModal();
                if (handler != null)
                {
                    handler(verifiedManager, reason);
                }
            }
            else
            {
                TxtManagerAuthPinError.Text = "Noto'g'ri menejer PIN-kodi yoki vakolat yetarli emas!";
                // A wrong PIN empties the buffer, so the next four digits start a fresh attempt.
                _managerPinBuffer = "";
                UpdateManagerPinDisplay();
            }
        }
    }
}
