/*
 * Runs a cash-in or cash-out entry form. Open sets the mode, restyles the two mode buttons, clears
 * the inputs and rebuilds a row of category chips, while quick-amount buttons add their Tag value
 * to the amount field. _movementType and _selectedCategory are the shared state that the chip
 * clicks and the save handler read. On save a positive amount is required and an empty reason
 * falls back to the chosen category. The control then hides itself, raising Closed, and only after
 * that raises CashMovementSubmitted; the close button and a backdrop click only hide it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlteDex.Views.Modals
{
    public partial class CashMovementModal : UserControl
    {
        /// <summary>
        /// Arguments are the movement type ("Kirim" or the other mode), the parsed amount, the
        /// reason text and the selected category. It is raised after Closed has already fired.
        /// </summary>
        public event Action<string, decimal, string, string> CashMovementSubmitted;
        public event Action Closed;

        /// <summary>
        /// Mode flag compared against "Kirim"; Open and BuildCategoryChips treat any other value as
        /// the cash-out mode.
        /// </summary>
        private string _movementType = "Kirim";
        private string _selectedCategory = "";

        public CashMovementModal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The two mode buttons also call this, so switching mode wipes the typed amount and reason
        /// and resets the category to the first chip of the new list.
        /// </summary>
        public void Open(string type)
        {
            // Any string other than "Kirim" takes the else branch, including the "Chiqim" passed
            // by the cash-out button.
            _movementType = type;
            if (_movementType == "Kirim")
            {
                BtnSelectCashIn.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#10B981"));
                BtnSelectCashIn.Foreground = System.Windows.Media.Brushes.White;
                BtnSelectCashOut.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                BtnSelectCashOut.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#64748B"));
                TxtCashMovementTitle.Text = "💵 Kassa Kirim (Avans / Fond)";
                BtnSaveCashMovement.Content = "✅ Kirimni Saqlash";
                BtnSaveCashMovement.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#10B981"));
            }
            else
            {
                BtnSelectCashOut.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EF4444"));
                BtnSelectCashOut.Foreground = System.Windows.Media.Brushes.White;
                BtnSelectCashIn.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                BtnSelectCashIn.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#64748B"));
                TxtCashMovementTitle.Text = "💸 Kassa Chiqim (Inkassatsiya / Xarajat)";
                BtnSaveCashMovement.Content = "✅ Chiqimni Saqlash";
                BtnSaveCashMovement.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EF4444"));
            }

            TxtCashMovementAmount.Text = "";
            TxtCashMovementReason.Text = "";
            // Must run after _movementType is set, because the category list is picked from it.
            BuildCategoryChips();
            this.Visibility = Visibility.Visible;
        }

        private void BuildCategoryChips()
        {
            // If the panel is not yet available, no chips are built and _selectedCategory keeps
            // its previous value.
            if (PanelCashCategories == null) return;
            PanelCashCategories.Children.Clear();

            string[] categories;
            if (_movementType == "Kirim")
            {
                categories = new string[] { "💵 Boshlang'ich fond", "🔄 Qaytarilgan qoldiq", "🏦 Bankdan kirim", "➕ Boshqa kirim" };
            }
            else
            {
                categories = new string[] { "🛒 Bozorlik", "🧹 Xo'jalik xarajati", "👤 Xodimlar avansi", "🛵 Kuryer / Yetkazish", "🏢 Ijara / Kommunal", "📦 Boshqa chiqim" };
            }

            // Selection starts at the first entry every time the chips are rebuilt, so each Open
            // call resets the chosen category.
            _selectedCategory = categories[0];

            foreach (string catName in categories)
            {
                Button btn = new Button();
                btn.Content = catName;
                btn.Margin = new Thickness(0, 0, 6, 6);
                btn.Padding = new Thickness(10, 6, 10, 6);
                btn.FontSize = 12;
                btn.BorderThickness = new Thickness(1);
                btn.Cursor = Cursors.Hand;
                UpdateCategoryButtonVisual(btn, catName == _selectedCategory);

                // The handler captures this iteration's catName and restyles every chip by
                // comparing its Content text with the new selection. Chip labels must stay
                // distinct for exactly one chip to be highlighted.
                btn.Click += (s, e) =>
                {
                    _selectedCategory = catName;
                    foreach (UIElement child in PanelCashCategories.Children)
                    {
                        Button b = child as Button;
                        if (b != null)
                        {
                            UpdateCategoryButtonVisual(b, b.Content.ToString() == _selectedCategory);
                        }
                    }
                };

                PanelCashCategories.Children.Add(btn);
            }
        }

        /// <summary>
        /// Only sets colours, border and font weight; the selected state itself lives in
        /// _selectedCategory.
        /// </summary>
        private void UpdateCategoryButtonVisual(Button btn, bool isSelected)
        {
            if (isSelected)
            {
                btn.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F9D9A"));
                btn.Foreground = System.Windows.Media.Brushes.White;
                btn.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0D8784"));
                btn.FontWeight = FontWeights.Bold;
            }
            else
            {
                btn.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                btn.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                btn.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E2E8F0"));
                btn.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Shared exit path for the close button, a backdrop click and save, so Closed fires on
        /// every hide, including after a successful save.
        /// </summary>
        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            if (Closed != null)
            {
                Closed();
            }
        }

        private void BtnSelectCashIn_Click(object sender, RoutedEventArgs e)
        {
            Open("Kirim");
        }

        private void BtnSelectCashOut_Click(object sender, RoutedEventArgs e)
        {
            Open("Chiqim");
        }

        private void BtnCloseCashMovement_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        /// <summary>
        /// Adds the button's numeric Tag to the current amount after stripping spaces and commas,
        /// so "1 000" plus Tag "500" becomes "1500". If the field does not parse, TryParse leaves 0
        /// and the result is just the Tag value.
        /// </summary>
        private void BtnQuickCashAmount_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null || btn.Tag == null) return;
            decimal amt = 0;
            if (decimal.TryParse(btn.Tag.ToString(), out amt))
            {
                decimal currentAmt = 0;
                decimal.TryParse((TxtCashMovementAmount.Text ?? "").Replace(" ", "").Replace(",", ""), out currentAmt);
                currentAmt += amt;
                // Format "0" shows the sum as a whole number without group separators, so the next
                // press parses it back directly.
                TxtCashMovementAmount.Text = currentAmt.ToString("0");
            }
        }

        private void BtnSaveCashMovement_Click(object sender, RoutedEventArgs e)
        {
            decimal amount = 0;
            // Same normalisation as the quick buttons; unparsable text yields 0, which the check
            // below rejects while leaving the form open with its input.
            decimal.TryParse((TxtCashMovementAmount.Text ?? "").Replace(" ", "").Replace(",", ""), out amount);
            if (amount <= 0)
            {
                MessageBox.Show("Iltimos, to'g'ri summani kiriting.", "Xatolik", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            string reason = (TxtCashMovementReason.Text ?? "").Trim();
            // A blank reason is replaced by the chip label, so the reason passed to subscribers is
            // not empty.
            if (string.IsNullOrEmpty(reason))
            {
                reason = _selectedCategory;
            }

            // Hiding first means Closed subscribers run before CashMovementSubmitted subscribers.
            HideModal();
            if (CashMovementSubmitted != null)
            {
                CashMovementSubmitted(_movementType, amount, reason, _selectedCategory);
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose source is the sender or any Grid close the form. Clicks on buttons
            // or text inside it have a different source and are ignored here.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
