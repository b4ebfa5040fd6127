/*
 * Lets the user enter a weight in kilograms for a product sold by weight. It reports the product,
 * weight, rounded price and any edited order item through WeightConfirmed. The text in _weightText
 * drives everything. Each edit path rewrites it and then calls UpdateCalculations, which parses it
 * into _weightKg, computes _calculatedTotal as price times weight, and refreshes the display and
 * the confirm button. Open seeds the weight from the existing item, then initialWeight, then 1 kg.
 * Confirm raises WeightConfirmed before HideModal raises Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    /// <summary>
    /// Vazn bo'yicha sotiladigan mahsulotlarning (kg) og'irligini kiritish modali
    /// </summary>
    public partial class WeightModal : UserControl
    {
        private Product _currentProduct;
        /// <summary>
        /// Order item being edited, or null when adding. It is passed back as-is in
        /// WeightConfirmed.
        /// </summary>
        private OrderItem _existingItem;
        private string _weightText = "1.0";
        private decimal _weightKg = 1.0m;
        /// <summary>
        /// Price for the parsed weight, rounded to whole units, and 0 when the weight is not
        /// positive.
        /// </summary>
        private decimal _calculatedTotal = 0;
        /// <summary>
        /// True after Open so the first digit replaces the seeded weight.
        /// </summary>
        private bool _freshInput = true;

        public event Action<Product, decimal, decimal, OrderItem> WeightConfirmed;
        public event Action Closed;

        public WeightModal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Modalni ochadi va joriy mahsulot og'irlik ma'lumotlarini yuklaydi
        /// </summary>
        public void Open(Product product, decimal initialWeight = 1.0m, OrderItem existingItem = null)
        {
            // The product may be omitted when existingItem is given, in which case its Product is
            // used. With neither, Open returns without showing anything.
            if (product == null && existingItem != null) product = existingItem.Product;
            if (product == null) return;

            _currentProduct = product;
            _existingItem = existingItem;

            if (existingItem != null && existingItem.WeightKg > 0)
            {
                _weightKg = existingItem.WeightKg;
            }
            else
            {
                _weightKg = initialWeight > 0 ? initialWeight : 1.0m;
            }

            // The "0.###" format with the invariant culture writes a dot and at most three
            // decimals, dropping trailing zeros. For example, 1.0 becomes "1" and 1.2345 becomes
            // "1.235".
            _weightText = _weightKg.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            _freshInput = true;

            TxtItemTitle.Text = $"⚖\uFE0F {product.Name}";
            TxtItemSubtitle.Text = $"1 kg narxi: {product.Price:N0} so'm";

            UpdateCalculations();
            Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void UpdateCalculations()
        {
            // Raqamni normal decimalga o'zgartirish
            string cleanStr = _weightText.Replace(',', '.');
            // Commas become dots, so either separator parses. Zero, negative or unparsable text
            // sets the weight to 0. Text such as "1." parses as 1.
            if (decimal.TryParse(cleanStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal parsed) && parsed > 0)
            {
                _weightKg = parsed;
            }
            else
            {
                _weightKg = 0;
            }

            if (_currentProduct != null && _weightKg > 0)
            {
                // Math.Round on a decimal rounds midpoints to even. For example, a price of 1001
                // at 0.5 kg gives 500.5, which is shown as 500.
                _calculatedTotal = Math.Round(_currentProduct.Price * _weightKg);
            }
            else
            {
                _calculatedTotal = 0;
            }

            if (TxtWeightDisplay != null)
            {
                TxtWeightDisplay.Text = string.IsNullOrEmpty(_weightText) ? "0" : _weightText;
            }

            if (TxtCalculatedTotal != null)
            {
                TxtCalculatedTotal.Text = $"{_calculatedTotal:N0} so'm";
            }

            if (BtnConfirmWeight != null)
            {
                BtnConfirmWeight.Content = $"⚖\uFE0F  SAVATGA QO'SHISH ({(string.IsNullOrEmpty(_weightText) ? "0" : _weightText)} kg)";
                // The enabled state and opacity follow the parsed weight, so text of "0" or "0."
                // greys out the button.
                BtnConfirmWeight.IsEnabled = _weightKg > 0;
                BtnConfirmWeight.Opacity = _weightKg > 0 ? 1.0 : 0.4;
            }
        }

        // ==========================================
        // TEZKOR KG O'ZGARTIRISH TUGMALARI
        // ==========================================
        private void BtnPreset_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag != null)
            {
                _weightText = btn.Tag.ToString();
                UpdateCalculations();
            }
        }

        private void BtnQuickDelta_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag != null)
            {
                // A Tag of "add_0.5" adds 0.5, and any other non-null Tag adds 0.1.
                decimal delta = 0.1m; // oddiy qo'shish
                if (btn.Tag.ToString() == "add_0.5") delta = 0.5m;
                
                // The delta adds to the last parsed _weightKg, not to the raw text. For example,
                // 1.2 + 0.5 rewrites the text as "1.7". _freshInput is left unchanged, so if it is
                // still true the next digit replaces the result.
                _weightKg += delta;
                _weightText = _weightKg.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                UpdateCalculations();
            }
        }

        private void Numpad_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                string val = btn.Content.ToString();
                // The first digit after Open replaces the seeded weight. A digit also replaces the
                // text when it is exactly "0", such as after clear.
                if (_freshInput || _weightText == "0")
                {
                    _weightText = val;
                }
                else
                {
                    // Appending stops at six characters, so "12.345" takes no more digits.
                    // Replacing is not limited.
                    if (_weightText.Length < 6)
                    {
                        _weightText += val;
                    }
                }
                _freshInput = false;
                UpdateCalculations();
            }
        }

        private void NumpadDot_Click(object sender, RoutedEventArgs e)
        {
            // Only a dot is looked for. If the seeded text such as "1.5" already has one, the
            // press is ignored and _freshInput stays true. Otherwise, opening at 1 kg and pressing
            // ".", then "5", gives "1.5".
            if (!_weightText.Contains("."))
            {
                if (string.IsNullOrEmpty(_weightText)) _weightText = "0."; else _weightText += ".";
                _freshInput = false;
                UpdateCalculations();
            }
        }

        private void NumpadClear_Click(object sender, RoutedEventArgs e)
        {
            // _freshInput is not touched here. The "0" text alone makes the next digit replace it.
            _weightText = "0";
            UpdateCalculations();
        }

        private void NumpadBack_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_weightText))
            {
                // Each press drops one character: "1.25" becomes "1.2", then "1." (which parses as
                // 1), then "1", then "0".
                _weightText = _weightText.Substring(0, _weightText.Length - 1);
                if (string.IsNullOrEmpty(_weightText)) _weightText = "0";
                UpdateCalculations();
            }
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (_currentProduct == null || _weightKg <= 0) return;

            // Raised before HideModal, so handlers see WeightConfirmed before Closed.
            WeightConfirmed?.Invoke(_currentProduct, _weightKg, _calculatedTotal, _existingItem);
            HideModal();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click whose original source is the sender itself cancels.
            if (e.OriginalSource == sender)
            {
                HideModal();
            }
        }
    }
}
