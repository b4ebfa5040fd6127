/*
 * Lets the user pick a whole-number quantity for an existing order item and reports it through
 * QuantityConfirmed. Open seeds the working value from the item and re-arms fresh input.
 * Minus/plus, preset buttons and a numpad with clear and backspace each edit _quantity and then
 * refresh the display. _freshInput makes the first numpad digit after opening, clearing or
 * backspacing to one digit replace the value instead of appending to it. Confirm, cancel and
 * backdrop clicks all pass through HideModal, which raises Closed. On confirm, Closed fires before
 * QuantityConfirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    /// <summary>
    /// Miqdorni kiritish modali boshqaruvchisi (Oddiy mahsulotlar uchun)
    /// </summary>
    public partial class ItemQuantityModal : UserControl
    {
        private OrderItem _currentItem;
        /// <summary>
        /// Working quantity. Minus stops at 1 and plus and the numpad stop at 999, but presets
        /// assign whatever their Tag parses to.
        /// </summary>
        private int _quantity = 1;
        /// <summary>
        /// True until a numpad digit is pressed; clear and single-digit backspace set it again.
        /// </summary>
        private bool _freshInput = true;

        public event Action<OrderItem, int> QuantityConfirmed;
        public event Action Closed;

        public ItemQuantityModal()
        {
            InitializeComponent();
        }

        public void Open(OrderItem item)
        {
            if (item == null) return;

            _currentItem = item;
            // A zero or negative current quantity opens as 1.
            _quantity = item.Quantity > 0 ? item.Quantity : 1;
            _freshInput = true;

            TxtItemTitle.Text = $"🔢 {item.Name}";
            TxtItemSubtitle.Text = $"Dona narxi: {item.Price:N0} so'm | Hozirgi soni: {item.Quantity}";
            
            UpdateDisplay();
            Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void UpdateDisplay()
        {
            if (TxtQuantityDisplay != null)
            {
                TxtQuantityDisplay.Text = _quantity.ToString();
            }
        }

        // ==========================================
        // SON O'ZGARTIRISH TUGMALARI
        // ==========================================

        private void BtnMinus_Click(object sender, RoutedEventArgs e)
        {
            if (_quantity > 1)
            {
                _quantity--;
                UpdateDisplay();
            }
        }

        private void BtnPlus_Click(object sender, RoutedEventArgs e)
        {
            if (_quantity < 999)
            {
                _quantity++;
                UpdateDisplay();
            }
        }

        private void BtnPreset_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag != null)
            {
                if (int.TryParse(btn.Tag.ToString(), out int val))
                {
                    _quantity = val;
                    UpdateDisplay();
                }
            }
        }

        private void Numpad_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // The digit comes from the button's Content. If the combined text does not parse,
                // _quantity stays as it was.
                string val = btn.Content.ToString();
                string currentStr = _quantity.ToString();
                
                // Agar 0 bo'lsa yoki ochilgandan (yoki C dan) keyingi birinchi raqam bo'lsa ustidan yangi raqam yozsin
                if (currentStr == "0" || _freshInput)
                {
                    currentStr = val;
                }
                else
                {
                    currentStr += val;
                }
                // Cleared even when the parse below fails, so later digits append.
                _freshInput = false;

                // Example: 12, then 5, gives "125", which is accepted. A further 0 gives "1250",
                // over 999, so the value stays 125. A fresh 0 parses as 0 and is stored as 1, so a
                // following 5 appends to give 15.
                if (int.TryParse(currentStr, out int parsedVal) && parsedVal <= 999)
                {
                    _quantity = parsedVal > 0 ? parsedVal : 1;
                    UpdateDisplay();
                }
            }
        }

        private void NumpadClear_Click(object sender, RoutedEventArgs e)
        {
            _quantity = 1;
            _freshInput = true;
            UpdateDisplay();
        }

        private void NumpadBack_Click(object sender, RoutedEventArgs e)
        {
            string currentStr = _quantity.ToString();
            // Backspace drops the last digit, so 125 becomes 12. A single digit resets to 1
            // instead of going empty.
            if (currentStr.Length > 1)
            {
                currentStr = currentStr.Substring(0, currentStr.Length - 1);
                if (int.TryParse(currentStr, out int val))
                {
                    _quantity = val > 0 ? val : 1;
                    UpdateDisplay();
                }
            }
            else
            {
                _quantity = 1;
                _freshInput = true; // 1 — o'rinbosar: keyingi raqam uning o'rniga yoziladi
                UpdateDisplay();
            }
        }

        // ==========================================
        // 🎯 TASDIQLASH VA YOPISH
        // ==========================================

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The button, minus and numpad never go below 1, but a preset Tag of 0 or less could,
            // and this check blocks confirming it.
            if (_currentItem != null && _quantity > 0)
            {
                // Hiding first means Closed fires before QuantityConfirmed. The handler receives
                // the item and the new number, and the item itself is not changed here.
                HideModal();
                QuantityConfirmed?.Invoke(_currentItem, _quantity);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any backdrop click cancels, raising Closed without QuantityConfirmed.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
