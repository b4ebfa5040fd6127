/*
 * Lets a cashier link a customer to the current order by phone number or card/keyfob code,
 * register an unknown customer, and choose how much bonus to spend. Input reaches DoSearch from a
 * keypad, the Enter key, or auto-search once nine characters are typed. A found or newly saved
 * customer goes to ShowCustomerDetails, which sets _currentCustomer and refreshes the card.
 * Quick-bonus buttons set _bonusToSpend, and the confirm or detach button reports the result
 * through CustomerAttached or CustomerDetached before hiding the control. _currentCustomer and
 * _bonusToSpend are shared by all handlers, and Open must be called first so that _orderTotal is
 * set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    /// <summary>
    /// Mijoz kartasi va telefon raqam orqali bonus ulash/yechish, yangi mijoz ro'yxatga olish modal boshqaruvi.
    /// </summary>
    public partial class CustomerBonusModal : UserControl
    {
        private Customer _currentCustomer;
        /// <summary>
        /// Order sum passed to Open; used to compute earnable cashback and the HALF quick-bonus
        /// amount.
        /// </summary>
        private decimal _orderTotal;
        /// <summary>
        /// Bonus amount to deduct from this order. It is reset to 0 whenever a different customer
        /// is shown, cleared, or detached.
        /// </summary>
        private decimal _bonusToSpend = 0m;

        /// <summary>
        /// Raised only on confirm when a customer is selected, with that customer and the chosen
        /// bonus amount.
        /// </summary>
        public event Action<Customer, decimal> CustomerAttached;
        public event Action CustomerDetached;

        public CustomerBonusModal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// State is assigned before the phone text is set, because setting the text can raise
        /// TextChanged and trigger a search. ShowCustomerDetails keeps currentBonusSpent only while
        /// the shown customer's Id matches _currentCustomer's, so reopening for the same customer
        /// keeps the previous spend.
        /// </summary>
        public void Open(Customer existingCustomer, decimal orderTotal, decimal currentBonusSpent = 0)
        {
            _orderTotal = orderTotal;
            _currentCustomer = existingCustomer;
            _bonusToSpend = currentBonusSpent;

            if (_currentCustomer != null)
            {
                // Shows the phone as bare local digits so the nine-digit auto-search in
                // TextChanged matches the typed format.
                TxtPhoneInput.Text = GetCleanPhoneDigits(_currentCustomer.Phone);
                ShowCustomerDetails(_currentCustomer);
            }
            else
            {
                TxtPhoneInput.Text = "";
                CardCustomerDetails.Visibility = Visibility.Collapsed;
                CardNewCustomer.Visibility = Visibility.Collapsed;
                BtnDetachCustomer.Visibility = Visibility.Collapsed;
            }

            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes only when the click lands on the backdrop grid itself, not on a child element
            // inside the dialog.
            if (e.OriginalSource == sender) Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        private void BtnNum_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;

            string val = btn.Tag.ToString();
            // Keypad input is capped at nine characters. Reaching the ninth fires TextChanged,
            // which runs the search automatically.
            if (TxtPhoneInput.Text.Length < 9) // 998XXXXXXmax raqam yoki 9 ta o'nli son
            {
                TxtPhoneInput.Text += val;
            }
        }

        private void BtnBackspace_Click(object sender, RoutedEventArgs e)
        {
            if (TxtPhoneInput.Text.Length > 0)
            {
                TxtPhoneInput.Text = TxtPhoneInput.Text.Substring(0, TxtPhoneInput.Text.Length - 1);
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            TxtPhoneInput.Text = "";
            CardCustomerDetails.Visibility = Visibility.Collapsed;
            CardNewCustomer.Visibility = Visibility.Collapsed;
            // Clears the selected customer without raising CustomerDetached, so the caller is only
            // told through a later confirm or detach.
            _currentCustomer = null;
            _bonusToSpend = 0;
        }

        private void TxtPhoneInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoSearch();
                e.Handled = true;
            }
        }

        private void TxtPhoneInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Auto-searches at exactly nine characters, the length of a local phone number without
            // the 998 prefix.
            if (TxtPhoneInput.Text.Length == 9)
            {
                DoSearch();
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e) => DoSearch();

        private void DoSearch()
        {
            string query = TxtPhoneInput.Text.Trim();
            if (string.IsNullOrEmpty(query)) return;

            // Card or barcode lookup runs first; the phone lookup runs only when it finds nothing.
            var foundByCard = DatabaseService.FindCustomerByCardOrBarcode(query);
            var found = foundByCard ?? DatabaseService.FindCustomerByPhone(query);

            if (found != null)
            {
                ShowCustomerDetails(found);
            }
            else
            {
                CardCustomerDetails.Visibility = Visibility.Collapsed;
                CardNewCustomer.Visibility = Visibility.Visible;
                BtnDetachCustomer.Visibility = Visibility.Collapsed;

                // Odatda 9 xonali bo'lsa telefon, bo'lmasa kartaga berilgan kod
                string purePhone = System.Text.RegularExpressions.Regex.Replace(query, @"\D", "");
                // Example: "901234567" prefills phone "901234567" and name "Mijoz 901234567".
                // "998901234567" drops the 998 prefix to give the same values. Any other input,
                // such as a card code, leaves the phone empty and prefills a guest name containing
                // the raw query.
                if (purePhone.Length == 9 || (purePhone.Length == 12 && purePhone.StartsWith("998")))
                {
                    TxtNewCustomerPhone.Text = purePhone.Length == 9 ? purePhone : purePhone.Substring(3);
                    TxtNewCustomerName.Text = "Mijoz " + TxtNewCustomerPhone.Text;
                    TxtNewCustomerHint.Text = "Ushbu raqam bazada topilmadi. Mijoz ismini kiriting:";
                }
                else
                {
                    TxtNewCustomerPhone.Text = "";
                    TxtNewCustomerName.Text = "Mehmon (" + query + ")";
                    TxtNewCustomerHint.Text = $"Brelok aniqlandi ({query}). Mijoz ismi va telefonini kiriting:";
                }
            }
        }

        private void ShowCustomerDetails(Customer c)
        {
            // Compares against the previous selection before overwriting it, so a spend chosen for
            // one customer never carries over to another.
            if (_currentCustomer?.Id != c.Id) _bonusToSpend = 0m; // boshqa mijozga avvalgisining bonusi o'tmaydi
            _currentCustomer = c;
            CardCustomerDetails.Visibility = Visibility.Visible;
            CardNewCustomer.Visibility = Visibility.Collapsed;
            BtnDetachCustomer.Visibility = Visibility.Visible;

            TxtCustomerName.Text = c.Name;
            TxtCustomerPhone.Text = c.FormattedPhone;
            
            // Daraja nomi
            TxtCustomerTier.Text = c.TierName;
            TxtCashbackRate.Text = $"{c.CashbackPercent:0.#}% Keshbek";
            TxtCustomerBonus.Text = c.FormattedBonusBalance;

            // Karta raqami ko'rinishi
            if (c.HasCard)
            {
                BadgeCustomerCard.Visibility = Visibility.Visible;
                TxtCustomerCard.Text = "💳 " + c.CardNumber;
            }
            else
            {
                BadgeCustomerCard.Visibility = Visibility.Collapsed;
            }

            // Ushbu buyurtmaga qancha keshbek kelishi:
            decimal earnable = Math.Round(_orderTotal * (c.CashbackPercent / 100m));
            TxtEarnableBonus.Text = $"+{earnable:N0} so'm";

            UpdateAppliedBonusDisplay();
        }

        // ── Bonuslardan foydalanish ──────────────────────────────────
        private void BtnQuickBonus_Click(object sender, RoutedEventArgs e)
        {
            if (_currentCustomer == null) return;
            var btn = sender as Button;
            if (btn == null) return;

            string tag = btn.Tag.ToString();
            decimal requested = 0m;

            // An unrecognised tag leaves requested at 0. HALF is half the order total, rounded
            // half to even; for example, 75001 gives 37500.5, which rounds to 37500.
            if (tag == "0")
            {
                requested = 0;
            }
            else if (tag == "10000")
            {
                requested = 10000m;
            }
            else if (tag == "HALF")
            {
                requested = Math.Round(_orderTotal * 0.5m);
            }
            else if (tag == "MAX")
            {
                requested = _currentCustomer.BonusBalance;
            }

            // Every request, including MAX (the full balance), goes through LoyaltyService with
            // the order total and balance before it is stored.
            _bonusToSpend = LoyaltyService.SanitizeBonusToSpend(_orderTotal, _currentCustomer.BonusBalance, requested);

            UpdateAppliedBonusDisplay();
        }

        private void UpdateAppliedBonusDisplay()
        {
            TxtAppliedBonus.Text = $"-{_bonusToSpend:N0} so'm";
        }

        // ── Yangi Mijoz Ro'yxatga Olish ──────────────────────────────
        private void BtnRegisterNew_Click(object sender, RoutedEventArgs e)
        {
            string rawSearch = TxtPhoneInput.Text.Trim();
            string newPhone = TxtNewCustomerPhone.Text.Trim();
            string newName = TxtNewCustomerName.Text.Trim();
            if (string.IsNullOrEmpty(newName)) newName = "Hurmatli Mijoz";

            // Agar bazadan raw kod yoki boshqa qiymat izlangan bo'lsa, u kartaga tegishli:
            if (string.IsNullOrEmpty(newPhone))
            {
                newPhone = rawSearch;
            }

            // Format +998XXXXXXXXX if valid 9 digits
            string cardStr = "";
            string purePhone = System.Text.RegularExpressions.Regex.Replace(newPhone, @"\D", "");
            // "901234567" becomes "+998901234567" and "998901234567" becomes "+998901234567".
            // Anything else stays as typed and does not start with "+".
            if (purePhone.Length == 9) newPhone = "+998" + purePhone;
            else if (purePhone.Length == 12 && purePhone.StartsWith("998")) newPhone = "+" + purePhone;

            // Agar izlangan qiymat telefon raqam bo'lmasa, yoki kitobdagi telefon raqamdan farq qilsa -> kartaga tegishli:
            if (!string.IsNullOrEmpty(rawSearch) && (!newPhone.StartsWith("+") || (rawSearch != newPhone && rawSearch != purePhone)))
            {
                cardStr = rawSearch;
            }

            var newCust = new Customer
            {
                Name = newName,
                Phone = newPhone,
                CardNumber = cardStr,
                CashbackPercent = 5.0m,
                BonusBalance = 0m,
                CreatedAt = DateTime.Now
            };

            // The new customer is shown only when the save reports success; otherwise the
            // registration card stays open.
            if (DatabaseService.SaveCustomer(newCust))
            {
                ShowCustomerDetails(newCust);
            }
        }

        // ── Mijozni Ajratish (Detach) ───────────────────────────────
        private void BtnDetachCustomer_Click(object sender, RoutedEventArgs e)
        {
            _currentCustomer = null;
            _bonusToSpend = 0m;
            // Local state is cleared before the event is raised, and the modal closes afterwards.
            CustomerDetached?.Invoke();
            Close();
        }

        // ── Tasdiqlash ──────────────────────────────────────────────
        private void BtnConfirmAttach_Click(object sender, RoutedEventArgs e)
        {
            if (_currentCustomer != null)
            {
                CustomerAttached?.Invoke(_currentCustomer, _bonusToSpend);
            }
            // Closes even when no customer is selected; in that case nothing is raised.
            Close();
        }

        private string GetCleanPhoneDigits(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return "";
            string digits = System.Text.RegularExpressions.Regex.Replace(phone, @"\D", "");
            // Strips non-digits and drops a leading 998 from 12-digit results. For example, "+998
            // 90 123 45 67" gives "901234567"; other lengths are returned as bare digits.
            if (digits.Length == 12 && digits.StartsWith("998")) return digits.Substring(3);
            if (digits.Length == 9) return digits;
            return digits;
        }
    }
}
