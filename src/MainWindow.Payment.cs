/*
 * Runs checkout for the current table. StartPayment decides what is being paid: the whole cart, or
 * a split-off portion held in _payItems. It then builds one button per payment method plus a split
 * option and shows the payment panel. The Pay* properties recompute subtotal, fee, discount, bonus
 * and total from that selection on every read, so the panel, the input handlers and the
 * confirmation all work from the same figures. Confirming validates the chosen method, saves a
 * receipt, applies loyalty, prints, and either closes the order or refreshes what is left, while
 * cancelling returns a split-off portion to the cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex
{
    /// <summary>
    /// To'lov (kassir / administrator, ochiq smena bilan), bonus va keshbek, cheklar bo'limi.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// CancelPayment adds these items back into _cart, while a confirmed payment just clears
        /// this field and leaves _cart as it is.
        /// </summary>
        private List<OrderItem> _payItems;      // null = butun savat; aks holda bo'lingan qism
        /// <summary>
        /// StartPayment resets this to null, and confirmation refuses to go on until a method
        /// button has set it.
        /// </summary>
        private PaymentMethodItem _payMethod;   // tanlangan to'lov turi

        /// <summary>
        /// ToList gives a snapshot, so the items captured at confirmation stay intact when _cart is
        /// cleared later in that method.
        /// </summary>
        private List<OrderItem> PayItems => _payItems ?? _cart.ToList();
        /// <summary>
        /// A split-off portion is charged with no discount and no bonus; both apply only when the
        /// whole cart is paid.
        /// </summary>
        private decimal PayDiscount => _payItems == null ? Discount : 0;
        private decimal PayBonus => _payItems == null ? BonusFor(Discount) : 0;
        private decimal PaySubtotal => CheckoutCalculator.CalculateSubtotal(PayItems);
        private decimal PayFee => CheckoutCalculator.CalculateServiceFee(PaySubtotal, _serviceFeeRate);
        /// <summary>
        /// Every read recalculates from live state, so callers that need a stable figure read it
        /// once into a local.
        /// </summary>
        private decimal PayTotal => CheckoutCalculator.CalculatePayableTotal(PaySubtotal, PayFee, PayDiscount, PayBonus);

        /// <summary>
        /// Each handler fetches the receipt's items from the database when its event fires, not
        /// when it is subscribed.
        /// </summary>
        private void WirePaymentEvents()
        {
            ReceiptDetailModal.PrintRequested += text => PrintToCashier(text);
            // Closing the receipt modal refreshes the order view, so it shows the state left by a
            // payment or a cancellation.
            ReceiptDetailModal.Closed += UpdateOrderView;
            ReceiptsView.ViewDetailRequested += r => ReceiptDetailModal.ShowReceipt($"Chek {r.ReceiptNumber}",
                ReceiptFormatter.FormatPaymentReceipt(r, DatabaseService.GetReceiptItems(r.Id), companyName: TenantContext.Current.TenantName));
            ReceiptsView.ReprintRequested += r => PrintToCashier(ReceiptFormatter.FormatReprintReceipt(r, DatabaseService.GetReceiptItems(r.Id), TenantContext.Current.TenantName));
            ReceiptsView.CancelRequested += ReceiptsView_CancelRequested;
            ReceiptsView.RefreshRequested += LoadReceipts;
        }

        private void BtnPay_Click(object sender, RoutedEventArgs e)
        {
            StartPayment(null);
        }

        private void StartPayment(List<OrderItem> items)
        {
            _payItems = items;
            _payMethod = null;
            // _payItems is assigned before this check so that CancelPayment can return a split-off
            // portion to the cart when permission is refused.
            if (!_employee.CanSettlePayment || _shiftId <= 0)
            {
                CancelPayment();
                Alert("Ruxsat yo'q", "To'lovni faqat ochiq smenadagi kassir yoki administrator qabul qiladi.");
                return;
            }
            // With no table or nothing to pay, it returns without a message, leaves the panel
            // hidden and keeps _payItems set.
            if (_table == null || PayItems.Count == 0) return;

            PaymentMethodsPanel.Children.Clear();
            var methods = DatabaseService.GetAllPaymentMethods(true);
            // The split option is not a stored method. The click handler and the confirm switch
            // recognise it only by its CategoryType string.
            methods.Add(new PaymentMethodItem { Name = "BO'LIB TO'LASH", CategoryType = "Split" });
            foreach (var method in methods)
            {
                // Tag carries the method object so that BtnPaymentMethod_Click can read it back
                // from the sender.
                var btn = new Button { Content = method.Name, Tag = method, Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 0, 6, 6) };
                btn.Click += BtnPaymentMethod_Click;
                PaymentMethodsPanel.Children.Add(btn);
            }
            CmbStaffEmployee.ItemsSource = DatabaseService.GetAllEmployees();
            // Amounts typed during an earlier payment are cleared, so change and remaining start
            // from empty input.
            TxtCashReceived.Text = TxtSplitCash.Text = TxtSplitCard.Text = TxtSplitOnline.Text = "";
            TxtPayMethod.Text = "To'lov turini tanlang";
            CashInputPanel.Visibility = SplitInputPanel.Visibility = StaffInputPanel.Visibility = Visibility.Collapsed;
            TxtPayTotal.Text = $"To'lov: {PayTotal:N0} so'm";
            PaymentPanel.Visibility = Visibility.Visible;
        }

        private void BtnPaymentMethod_Click(object sender, RoutedEventArgs e)
        {
            // The cast relies on every button in this panel having been built in StartPayment with
            // a PaymentMethodItem tag.
            _payMethod = (PaymentMethodItem)((Button)sender).Tag;
            TxtPayMethod.Text = "To'lov turi: " + _payMethod.Name;
            // At most one input panel is shown at a time. Categories other than Cash, Split and
            // Staff show none.
            CashInputPanel.Visibility = _payMethod.CategoryType == "Cash" ? Visibility.Visible : Visibility.Collapsed;
            SplitInputPanel.Visibility = _payMethod.CategoryType == "Split" ? Visibility.Visible : Visibility.Collapsed;
            StaffInputPanel.Visibility = _payMethod.CategoryType == "Staff" ? Visibility.Visible : Visibility.Collapsed;
            // Calls the text handler directly with null event args, so change and remaining are
            // recalculated for the newly chosen method.
            PaymentInput_TextChanged(sender, null);
        }

        private void PaymentInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // These guards cover calls made before the named elements or a table exist, such as
            // text changes raised while the window is still being built.
            if (TxtChange == null || TxtSplitRemaining == null || _table == null) return;
            decimal payable = PayTotal;
            TxtChange.Text = $"Qaytim: {CheckoutCalculator.CalculateChange(ParseAmount(TxtCashReceived.Text), payable):N0} so'm";
            TxtSplitRemaining.Text = $"Qoldi: {CheckoutCalculator.CalculateSplitRemaining(payable, ParseAmount(TxtSplitCash.Text), ParseAmount(TxtSplitCard.Text), ParseAmount(TxtSplitOnline.Text)):N0} so'm";
        }

        private void BtnCancelPayment_Click(object sender, RoutedEventArgs e)
        {
            CancelPayment();
        }

        /// <summary>To'lov bekor qilinsa, bo'lingan qism stolga qaytadi.</summary>
        private void CancelPayment()
        {
            PaymentPanel.Visibility = Visibility.Collapsed;
            // A whole-cart payment leaves nothing to restore. Only a split-off portion is appended
            // back to the cart, and then the cart views are refreshed.
            if (_payItems != null)
            {
                foreach (var item in _payItems) _cart.Add(item);
                _payItems = null;
                CartChanged();
            }
        }

        private void BtnConfirmPayment_Click(object sender, RoutedEventArgs e)
        {
            if (_table == null) return;
            if (_payMethod == null)
            {
                Alert("To'lov turi tanlanmadi", "Iltimos, to'lov turini tanlang.");
                return;
            }

            // Items, bonus and total are read once here. Later steps clear _cart and _payItems,
            // and that would change what the Pay* properties return.
            var items = PayItems;
            decimal bonus = PayBonus, payable = PayTotal, change = 0;
            var rec = new Receipt();
            switch (_payMethod.CategoryType)
            {
                case "Cash":
                    decimal received = ParseAmount(TxtCashReceived.Text);
                    // A short cash amount aborts before anything is saved or printed.
                    if (received < payable)
                    {
                        Alert("Summa yetarli emas", $"Olingan naqd pul to'lov summasidan ({payable:N0} so'm) kam.");
                        return;
                    }
                    change = CheckoutCalculator.CalculateChange(received, payable);
                    rec.PaymentMethod = "NAQD PUL";
                    // The receipt stores the payable amount, not the amount handed over. The
                    // difference appears only as change on the printed text.
                    rec.CashAmount = payable;
                    break;
                case "Card":
                    rec.PaymentMethod = "UZCARD / HUMO";
                    rec.CardAmount = payable;
                    break;
                case "Split":
                    rec.CashAmount = ParseAmount(TxtSplitCash.Text);
                    rec.CardAmount = ParseAmount(TxtSplitCard.Text);
                    rec.OnlineAmount = ParseAmount(TxtSplitOnline.Text);
                    // Any non-zero remaining, whether over or under, rejects the payment, so the
                    // three parts must settle the total exactly.
                    if (CheckoutCalculator.CalculateSplitRemaining(payable, rec.CashAmount, rec.CardAmount, rec.OnlineAmount) != 0)
                    {
                        Alert("Summalar mos emas", $"Naqd, karta va onlayn qismlar yig'indisi {payable:N0} so'm bo'lishi kerak.");
                        return;
                    }
                    rec.PaymentMethod = "BO'LIB TO'LASH";
                    break;
                case "Staff":
                    // A staff charge needs a chosen employee, and it records that employee instead
                    // of any cash, card or online amount.
                    if (!(CmbStaffEmployee.SelectedItem is Employee staff))
                    {
                        Alert("Xodim tanlanmadi", "Qaysi xodim hisobiga yozilishini tanlang.");
                        return;
                    }
                    rec.StaffEmployeeId = staff.Id;
                    rec.StaffEmployeeName = staff.Name;
                    rec.PaymentMethod = _payMethod.Name.ToUpper();
                    break;
                // Other categories take the method's name. Only Online records an amount, so any
                // other category leaves all three amount fields at their defaults.
                default:
                    rec.PaymentMethod = _payMethod.Name.ToUpper();
                    if (_payMethod.CategoryType == "Online") rec.OnlineAmount = payable;
                    break;
            }

            // The number joins a fixed prefix, today's date as year, month and day digits, and the
            // next sequence value from the database.
            rec.ReceiptNumber = "CHK-" + DateTime.Now.ToString("yyyyMMdd") + "-" + DatabaseService.GetNextReceiptNumber();
            rec.TableNumber = _table.Number;
            rec.WaiterName = _table.WaiterName;
            rec.CashierName = _employee.Name;
            rec.Subtotal = PaySubtotal;
            rec.ServiceFee = PayFee;
            rec.DiscountAmount = PayDiscount;
            rec.GrandTotal = payable;
            rec.GuestCount = _table.GuestCount;
            rec.CreatedAt = DateTime.Now;
            rec.Status = "To'langan";
            // Loyalty transactions and the printed text below both read rec.Id and the saved
            // items, so they have to come after this save.
            DatabaseService.SaveReceipt(rec, _shiftId, items);

            decimal earned = ApplyLoyalty(rec, payable, bonus);
            string text = ReceiptFormatter.FormatPaymentReceipt(rec, DatabaseService.GetReceiptItems(rec.Id), change, TenantContext.Current.TenantName,
                customer: _customer, bonusSpent: bonus, bonusEarned: earned);
            // The flag is true only when the receipt holds a cash portion: a cash payment, or a
            // split payment with a cash part.
            PrintToCashier(text, rec.CashAmount > 0);
            ReceiptDetailModal.ShowReceipt($"Chek {rec.ReceiptNumber}", text);

            PaymentPanel.Visibility = Visibility.Collapsed;
            // After a whole-cart payment the cart is emptied. A split-off portion was already
            // outside the cart, so the remaining items stay, and an empty cart closes the order.
            if (_payItems == null) _cart.Clear();
            _payItems = null;
            if (_cart.Count == 0)
            {
                CloseOrder();
            }
            else
            {
                CartChanged();
            }
            LoadReceipts();
            UpdateZReport();

            // The cash-limit check runs after the payment is stored. It only warns and does not
            // undo anything.
            if (DatabaseService.IsCashDrawerLimitExceeded(_shiftId, out decimal currentCash, out decimal maxLimit))
                Alert("Kassada naqd pul ko'p", $"Kassada {currentCash:N0} so'm bor (chegara {maxLimit:N0} so'm). Iltimos, inkassatsiya (chiqim) qiling.");
        }

        /// <summary>Bonus sarfi, keshbek, mijoz statistikasi va darajasi.</summary>
        private decimal ApplyLoyalty(Receipt rec, decimal payable, decimal bonusSpent)
        {
            var c = _customer;
            // Without an attached customer there is no bonus spend, no cashback and no customer
            // statistics, and the method returns 0.
            if (c == null) return 0;

            // Spent bonus is recorded as a negative transaction, and the balance is replaced with
            // the value the database returns.
            if (bonusSpent > 0)
                c.BonusBalance = DatabaseService.ApplyBonusTransaction(c.Id, rec.Id, -bonusSpent, "SPEND_BONUS", _employee.Name, rec.ReceiptNumber);

            decimal earned = 0;
            // Cashback depends on the loyalty switch, while bonus spending above is recorded
            // whether or not it is on.
            if (LoyaltyService.GetLoyaltySettings().IsEnabled)
            {
                // Cashback is a percentage of the payable amount, rounded to a whole number. For
                // example, 12,345 at 5% gives 617.25, which rounds to 617.
                earned = Math.Round(payable * c.CashbackPercent / 100m);
                if (earned > 0)
                    c.BonusBalance = DatabaseService.ApplyBonusTransaction(c.Id, rec.Id, earned, "EARN_CASHBACK", _employee.Name, rec.ReceiptNumber);
            }

            // Visit statistics are saved before the tier update, which recalculates the tier from
            // the new TotalSpent.
            c.TotalSpent += payable;
            c.VisitsCount++;
            c.LastVisit = DateTime.Now;
            DatabaseService.SaveCustomer(c);
            DatabaseService.UpdateCustomerTierAndCashback(c.Id, c.TotalSpent);
            return earned;
        }

        /// <summary>Stolni bo'shatadi (buyurtma bazadan, chegirma va mijoz xotiradan o'chiriladi).</summary>
        private void FreeTable(RestaurantTable table)
        {
            // The stored active order and the in-memory extras for this table id are removed
            // first, then the table object is reset to an empty, free state.
            DatabaseService.ClearActiveTableOrder(table.Id);
            _orderExtras.Remove(table.Id);
            table.Status = TableStatus.Free;
            table.CartItems = new List<OrderItem>();
            table.TotalAmount = 0;
            table.GuestCount = 0;
            table.WaiterName = null;
            table.OpenedAt = null;
        }

        // ============================================================
        // CHEKLAR
        // ============================================================
        private void LoadReceipts()
        {
            // The whole list is reloaded; payment confirmation and receipt cancellation both call
            // this afterwards.
            ReceiptsView.SetReceipts(DataService.GetDefaultReceipts());
        }

        private void ReceiptsView_CancelRequested(Receipt r)
        {
            // An already cancelled receipt is rejected before any manager PIN is asked for.
            if (r.IsCancelled)
            {
                Alert("Chek bekor qilingan", $"{r.ReceiptNumber} cheki allaqachon bekor qilingan.");
                return;
            }
            ManagerAuthModal.PromptManagerPin("Chekni bekor qilish", $"{r.ReceiptNumber} • {r.TableNumber} • {r.FormattedTotal}",
                (manager, reason) =>
                {
                    // If the database cancellation fails, nothing is logged, printed or refreshed.
                    if (!DatabaseService.CancelReceipt(r.Id, reason, manager.Name)) return;
                    DatabaseService.LogSecurityEvent(_employee.Name, _employee.Role, "CHEK_BEKOR", r.TableNumber,
                        $"{r.ReceiptNumber} bekor qilindi ({r.FormattedTotal})", reason, manager.Name);
                    PrintToCashier(ReceiptFormatter.FormatCancellationReceipt(r, DatabaseService.GetReceiptItems(r.Id), reason, manager.Name, TenantContext.Current.TenantName));
                    LoadReceipts();
                    UpdateZReport();
                });
        }
    }
}
