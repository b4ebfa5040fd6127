/*
 * Holds the window-wide state and handles PIN login and logout, the table floor, opening and
 * closing orders, and the computed order totals. The current table lives in `_table`, and its
 * lines live in the `_cart` collection bound to the cart list. Each table's discount and customer
 * are stored in `_orderExtras`, loaded into four fields when an order opens and written back on
 * every `CartChanged`. Totals are computed properties chained from `Subtotal` to `Payable` and
 * recalculated on every read. Leaving an order goes through `LeaveOrder`, which can stop at the
 * unsent-lines prompt before `Proceed` performs the navigation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex
{
    /// <summary>
    /// Asosiy oyna: PIN orqali kirish, zal (stollar), buyurtma, to'lov, cheklar, kassa va Z-hisobot.
    /// Barcha ko'rinish va modallar shu oynada yaratiladi va xizmatlarga ulanadi.
    /// </summary>
    public partial class MainWindow : Window
    {
        // ---- Oyna holati ----
        private Employee _employee;
        /// <summary>
        /// 0 means no shift. Login sets it only for employees who can settle payments.
        /// </summary>
        private int _shiftId;
        private List<RestaurantTable> _tables = new List<RestaurantTable>();
        /// <summary>
        /// Null while no order is open. Most order handlers return early on null.
        /// </summary>
        private RestaurantTable _table;
        /// <summary>
        /// The same instance stays bound to `CartList`, so it is refilled with `Clear` and `Add`
        /// and never reassigned.
        /// </summary>
        private readonly ObservableCollection<OrderItem> _cart = new ObservableCollection<OrderItem>();
        /// <summary>
        /// Replaced at login from the ServiceChargeRate setting.
        /// </summary>
        private decimal _serviceFeeRate = 0.10m;

        // Joriy buyurtma chegirmasi va mijozi; har bir stolniki stol Id bo'yicha, stol to'languncha yoki bo'shaguncha saqlanadi
        private readonly Dictionary<int, (decimal Discount, string Reason, Customer Customer, decimal Bonus)> _orderExtras =
            new Dictionary<int, (decimal Discount, string Reason, Customer Customer, decimal Bonus)>();
        /// <summary>
        /// These four fields mirror the `_orderExtras` entry of the current table.
        /// </summary>
        private decimal _discount;
        private string _discountReason;
        private Customer _customer;
        private decimal _bonus;

        public MainWindow()
        {
            InitializeComponent();
            CartList.ItemsSource = _cart;
            // Handlers are wired after `InitializeComponent`, because they subscribe to modals the
            // XAML creates.
            WireOrderEvents();
            WirePaymentEvents();
            WireShiftEvents();
            TxtPin.Focus();
        }

        // ============================================================
        // KIRISH / CHIQISH
        // ============================================================
        private void TxtPin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) BtnLogin_Click(sender, e);
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The PIN box is cleared whether or not the PIN matched.
            var emp = DatabaseService.FindEmployeeByPin(TxtPin.Password);
            TxtPin.Clear();
            if (emp == null)
            {
                Alert("Kirish rad etildi", "Noto'g'ri PIN-kod. Qaytadan kiriting.");
                return;
            }

            _employee = emp;
            // Reset first, so an employee without payment rights never inherits the previous
            // user's shift.
            _shiftId = 0;
            if (emp.CanSettlePayment)
            {
                var shift = DatabaseService.GetActiveShift(emp.Id);
                // Reuses the employee's open shift if there is one, otherwise opens a new one.
                _shiftId = shift != null ? shift.Id : DatabaseService.OpenShift(emp.Id, emp.Name);
            }

            var tenant = TenantContext.Current;
            Title = $"{tenant.TenantName} ({tenant.BranchName}) — {emp.Name} ({emp.Role})";
            TxtHeader.Text = $"{tenant.TenantName} • {tenant.BranchName}";
            BtnEmployee.Content = $"👤 {emp.Name}";

            // Parsed with the invariant culture. Example: "12.5" gives 0.125. If parsing fails the
            // rate becomes 0, so no service fee is charged.
            decimal.TryParse(DatabaseService.GetSetting("ServiceChargeRate", "10"), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal rate);
            _serviceFeeRate = rate / 100m;

            Visibility cashier = emp.CanSettlePayment ? Visibility.Visible : Visibility.Collapsed;
            Visibility admin = emp.CanManageStaff ? Visibility.Visible : Visibility.Collapsed;
            // Payment, cash and Z-report controls are hidden for employees who cannot settle
            // payments.
            BtnPay.Visibility = BtnCashIn.Visibility = BtnCashOut.Visibility = TabZReport.Visibility = cashier;
            BtnStaffPins.Visibility = TabMenuAdmin.Visibility = admin;

            LoadTables();
            LoadMenu();
            LoadReceipts();
            LoadAdminLists();
            // Runs after `_shiftId` is set, so the report uses this login's shift.
            UpdateZReport();
            UpdateBell();

            MainTabs.SelectedIndex = 0;
            LoginPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Going through `LeaveOrder` means unsent lines are offered for sending or discarding
            // before logout.
            LeaveOrder("logout");
        }

        private void Logout()
        {
            // Closing the order first frees the current table if its cart is empty.
            CloseOrder();
            _employee = null;
            _shiftId = 0;
            Title = "OBTETRO";
            MainPanel.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Visible;
            TxtPin.Focus();
        }

        // ============================================================
        // ZAL (STOLLAR)
        // ============================================================
        private void LoadTables()
        {
            // Tables are rebuilt from the defaults, then saved active orders are applied on top.
            _tables = DataService.GetDefaultTables();
            DatabaseService.LoadActiveTableOrders(_tables);
            foreach (var res in DatabaseService.GetActiveReservations())
            {
                var t = _tables.FirstOrDefault(x => x.Id == res.TableId);
                // Reservations mark only tables that are still Free. Once one reservation sets
                // Reserved, any later reservation for the same table is skipped.
                if (t == null || t.Status != TableStatus.Free) continue;
                t.Status = TableStatus.Reserved;
                t.ReservationGuestName = res.GuestName;
                t.ReservationPhone = res.Phone;
                t.ReservationTime = res.ReservedFor;
                t.ReservationDeposit = res.DepositAmount;
                t.ReservationNotes = res.Notes;
                t.GuestCount = res.GuestCount;
            }
            RefreshFloor();
        }

        private void RefreshFloor()
        {
            // Clearing and reassigning forces the list to rebuild from the same `_tables`
            // instance, which reassigning alone would not do.
            TablesList.ItemsSource = null;
            TablesList.ItemsSource = _tables;
        }

        private void BtnTable_Click(object sender, RoutedEventArgs e)
        {
            var table = ((Button)sender).Tag as RestaurantTable;
            // Clicking the table already open does nothing.
            if (table != null && table != _table) LeaveOrder(table);
        }

        private void BtnBackToFloor_Click(object sender, RoutedEventArgs e)
        {
            LeaveOrder("floor");
        }

        /// <summary>
        /// Buyurtmadan chiqish (zalga, boshqa stolga yoki tizimdan): yuborilmagan taomlar bo'lsa avval so'raladi.
        /// </summary>
        private void LeaveOrder(object whereTo)
        {
            // The unsent-lines prompt appears only when a table is open and has unsent lines.
            var unsent = _cart.Where(i => !i.IsSentToKitchen).ToList();
            if (_table != null && unsent.Count > 0)
            {
                UnsentDraftAlertModal.Open(unsent, whereTo);
                return;
            }
            Proceed(whereTo);
        }

        private void Proceed(object whereTo)
        {
            // A table destination opens that table, the string "logout" logs out, and anything
            // else, such as "floor", just closes the order.
            if (whereTo is RestaurantTable table) SelectTable(table);
            else if (Equals(whereTo, "logout")) Logout();
            else CloseOrder();
        }

        private void SelectTable(RestaurantTable table)
        {
            // The current order is closed first. Free or reserved tables ask for a guest count,
            // pre-check tables show the action modal, and all others open directly.
            CloseOrder();
            if (table.Status == TableStatus.Free || table.Status == TableStatus.Reserved) GuestCountModal.Open(table);
            else if (table.Status == TableStatus.PreCheck) PrecheckActionModal.Open(table);
            else OpenOrder(table);
        }

        private void OpenOrder(RestaurantTable table)
        {
            // Extras are loaded before `_table` changes. A table with no entry gets zeros and
            // nulls, which clears the previous table's discount and customer.
            LoadOrderExtras(table);
            _table = table;
            _cart.Clear();
            foreach (var item in table.CartItems ?? new List<OrderItem>()) _cart.Add(item);
            OrderPanel.Visibility = Visibility.Visible;
            UpdateOrderView();
        }

        private void CloseOrder()
        {
            // Any payment in progress is cancelled before the order is dropped.
            CancelPayment();
            if (_table != null && _cart.Count == 0) FreeTable(_table); // bo'sh buyurtma stolni band qilib turmaydi
            _table = null;
            _cart.Clear();
            OrderPanel.Visibility = Visibility.Collapsed;
            RefreshFloor();
        }

        private void LoadOrderExtras(RestaurantTable table)
        {
            // A missing key leaves `extras` at its default tuple, which the deconstruction copies
            // into all four fields.
            _orderExtras.TryGetValue(table.Id, out var extras);
            (_discount, _discountReason, _customer, _bonus) = extras;
        }

        // ============================================================
        // HISOB-KITOB VA SAVAT
        // ============================================================
        private decimal Subtotal => CheckoutCalculator.CalculateSubtotal(_cart);
        /// <summary>
        /// Each total reads `Subtotal`, which recomputes from `_cart`, so values always reflect the
        /// current lines.
        /// </summary>
        private decimal ServiceFee => CheckoutCalculator.CalculateServiceFee(Subtotal, _serviceFeeRate);
        private decimal Discount => CheckoutCalculator.SanitizeDiscount(_discount, Subtotal);
        private decimal PayableBeforeBonus => CheckoutCalculator.CalculatePayableTotal(Subtotal, ServiceFee, Discount);
        /// <summary>
        /// The bonus is judged against the sanitized discount, not the raw `_discount`.
        /// </summary>
        private decimal Payable => CheckoutCalculator.CalculatePayableTotal(Subtotal, ServiceFee, Discount, BonusFor(Discount));

        /// <summary>Bonus chegirmali buyurtmaga faqat sozlama ruxsat bersa ishlatiladi; joriy summa va balansga qayta cheklanadi.</summary>
        private decimal BonusFor(decimal discount)
        {
            if (_customer == null) return 0;
            if (discount > 0 && !LoyaltyService.GetLoyaltySettings().AllowOnDiscountedOrders) return 0;
            return LoyaltyService.SanitizeBonusToSpend(PayableBeforeBonus, _customer.BonusBalance, _bonus);
        }

        /// <summary>Savat o'zgargandan keyin: stolga yozish, summani hisoblash va bazada saqlash.</summary>
        private void CartChanged()
        {
            if (_table == null) return;
            // Stores a copy of the cart, so later `Clear` calls on `_cart` leave the table's lines
            // intact.
            _table.CartItems = _cart.ToList();
            _orderExtras[_table.Id] = (_discount, _discountReason, _customer, _bonus);
            // The stored table total is the amount due after discount and bonus.
            _table.TotalAmount = Payable;
            DatabaseService.SaveActiveTableOrder(_table);
            UpdateOrderView();
        }

        private void UpdateOrderView()
        {
            if (_table == null) return;
            TxtOrderTitle.Text = $"{_table.Number} ({_table.Zone}) • {_table.GuestCount} kishi • {_table.WaiterName} • {_table.StatusText}";
            TxtOrderTotals.Text =
                $"Oraliq summa: {Subtotal:N0} so'm\n" +
                $"Xizmat haqi ({_serviceFeeRate * 100m:0.#}%): {ServiceFee:N0} so'm\n" +
                $"Chegirma: -{Discount:N0} so'm\n" +
                $"Bonus: -{BonusFor(Discount):N0} so'm" +
                (_customer != null ? $"\nMijoz: {_customer.DisplayNameWithBonus}" : "");
            TxtOrderPayable.Text = $"JAMI: {Payable:N0} so'm";
            // Redraws the floor so the table tile shows the new total and status.
            RefreshFloor();
        }

        // ============================================================
        // YORDAMCHILAR
        // ============================================================
        private void Alert(string title, string message)
        {
            AlertConfirmModal.ShowAlert(title, message);
        }

        /// <summary>Printerga yuboradi (pul qutisi faqat printerda yoqilgan bo'lsa ochiladi); qabul qilmasa ogohlantiradi.</summary>
        private bool Print(PrinterDevice printer, string text, bool openDrawer = false)
        {
            // A null printer is not sent anything and the alert names it "Printer". The drawer
            // opens only when both the caller and the printer allow it.
            if (printer != null && PrintService.PrintReceiptText(printer, text, printer.AutoCut, openDrawer && printer.OpenDrawer, printer.BuzzerBeep))
                return true;
            Alert("Chop etilmadi", $"'{(printer != null ? printer.Name : "Printer")}' printeriga yuborib bo'lmadi. Printer ulanishini tekshiring.");
            return false;
        }

        private bool PrintToCashier(string text, bool openDrawer = false)
        {
            return Print(DatabaseService.GetDefaultCashierPrinter(), text, openDrawer);
        }

        private static decimal ParseAmount(string text)
        {
            // Spaces and commas are stripped before parsing, so "1 250 000" gives 1250000 and
            // "12,5" gives 125. Text that cannot be parsed gives 0.
            decimal.TryParse((text ?? "").Replace(" ", "").Replace(",", ""), out decimal value);
            return value;
        }
    }
}
