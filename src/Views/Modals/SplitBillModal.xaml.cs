/*
 * Splits a table's cart into two parts and settles the second part by paying it, moving it to a
 * free table or printing two pre-checks. Open copies the cart into the left list and empties the
 * right. Move buttons shift items between the lists, and each move recomputes both totals through
 * SplitBillService. The pay and move actions overwrite the caller's cart with the left list's
 * copies, then raise CartUpdated before the event that hands off the right part. Open must run
 * first, since the other handlers rely on the table, cart, rate and employee it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class SplitBillModal : UserControl
    {
        public event Action CloseRequested;
        public event Action<List<OrderItem>> PaySecondRequested;
        public event Action<RestaurantTable, List<OrderItem>> MoveToNewTableRequested;
        public event Action CartUpdated;

        /// <summary>
        /// Host-supplied alert callback taking title, message, icon, icon background and button
        /// text; when it is not set, alerts fall back to a plain MessageBox.
        /// </summary>
        public Action<string, string, string, string, string> ShowAlert;
        private void ShowInAppAlert(string title, string message, string icon = "ℹ️", string iconBg = "#F0FAF9", string btnText = "Tushundim")
        {
            if (ShowAlert != null) ShowAlert(title, message, icon, iconBg, btnText);
            else MessageBox.Show(message, title);
        }



        // Split Bill Modali holati
        private System.Collections.ObjectModel.ObservableCollection<OrderItem> _splitBillPrimaryList = new System.Collections.ObjectModel.ObservableCollection<OrderItem>();
        /// <summary>
        /// The right-hand part, filled only by move clicks and read by the pay, move and print
        /// actions.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<OrderItem> _splitBillSecondList = new System.Collections.ObjectModel.ObservableCollection<OrderItem>();
        private RestaurantTable _selectedTable = null;
        /// <summary>
        /// The caller's own cart collection, replaced in place on pay or move so the host sees the
        /// change through the same instance.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<OrderItem> _sourceCart = null;
        private decimal _serviceFeeRate = 0.10m;
        private string _employeeName = "Kassir";
        private string _employeeRole = "Kassa";
        /// <summary>
        /// Candidate targets for the transfer; when null, the move finds no free table and stops
        /// with an alert.
        /// </summary>
        private List<RestaurantTable> _allTables = null;

        public SplitBillModal()
        {
            InitializeComponent();
            LstSplitPrimary.ItemsSource = _splitBillPrimaryList;
            LstSplitSecond.ItemsSource = _splitBillSecondList;
        }

        public void Open(RestaurantTable table, System.Collections.ObjectModel.ObservableCollection<OrderItem> cart, decimal serviceFeeRate, string empName, string empRole, List<RestaurantTable> allTables)
        {
            // Both checks return before any state is stored, leaving the previous table and lists
            // as they were.
            if (table == null) { ShowInAppAlert("Xatolik", "Avval biror stolni tanlang.", "⚠️", "#FEF2F2", "Tushundim"); return; }
            if (cart == null || cart.Count == 0) { ShowInAppAlert("Savat Bo'sh", "Bo'lish uchun stolda kamida bitta taom bo'lishi kerak.", "ℹ️", "#EFF6FF", "Tushundim"); return; }

            _selectedTable = table;
            _sourceCart = cart;
            _serviceFeeRate = serviceFeeRate;
            _employeeName = empName ?? "Kassir";
            _employeeRole = empRole ?? "Kassa";
            _allTables = allTables;

            _splitBillPrimaryList.Clear();
            _splitBillSecondList.Clear();

            // Each cart line is copied into a new OrderItem, so moving items here does not touch
            // the cart's own objects until pay or move; the Product reference is shared, not
            // copied.
            foreach (var item in cart)
            {
                // Deep copy bo'lmagan soddaroq variant (UI ko'rsatishi uchun)
                _splitBillPrimaryList.Add(new OrderItem
                {
                    Product = item.Product,
                    Quantity = item.Quantity,
                    Notes = item.Notes,
                    ModifierExtraPrice = item.ModifierExtraPrice,
                    WeightKg = item.WeightKg,
                    IsSentToKitchen = item.IsSentToKitchen,
                    GuestNumber = item.GuestNumber
                });
            }

            TxtSplitModalTitle.Text = $"✂️ {table.Number} ({table.Zone}) — Hisobni Bo'lish (Split Bill)";
            // Totals are refreshed here and after every move, so the labels always match the
            // current lists.
            UpdateSplitBillTotals();
            this.Visibility = Visibility.Visible;
        }

        private void UpdateSplitBillTotals()
        {
            decimal pSub = SplitBillService.CalculateSubtotal(_splitBillPrimaryList);
            decimal pServ = SplitBillService.CalculateServiceFee(pSub, _serviceFeeRate);
            // Both sides use the same service rate and pass 0 as the third argument to
            // CalculateGrandTotal, and each side is totalled on its own.
            decimal pGrand = SplitBillService.CalculateGrandTotal(pSub, pServ, 0);

            decimal sSub = SplitBillService.CalculateSubtotal(_splitBillSecondList);
            decimal sServ = SplitBillService.CalculateServiceFee(sSub, _serviceFeeRate);
            decimal sGrand = SplitBillService.CalculateGrandTotal(sSub, sServ, 0);

            TxtSplitPrimaryTotal.Text = $"Jami: {pGrand:N0} so'm";
            TxtSplitSecondTotal.Text = $"Jami: {sGrand:N0} so'm";
        }

        private void BtnMoveToSecond_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            if (!(btn.DataContext is OrderItem item)) return;

            // The clicked row's item and 1 are passed to MoveItem, then both totals are refreshed.
            SplitBillService.MoveItem(_splitBillPrimaryList, _splitBillSecondList, item, 1);
            UpdateSplitBillTotals();
        }

        private void BtnMoveToPrimary_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            if (!(btn.DataContext is OrderItem item)) return;

            SplitBillService.MoveItem(_splitBillSecondList, _splitBillPrimaryList, item, 1);
            UpdateSplitBillTotals();
        }

        private void BtnCloseSplitBill_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // Closing leaves the caller's cart untouched; the split lists keep their contents
            // until the next Open clears them.
            CloseRequested?.Invoke();
        }

        private void BtnPaySplitSecond_Click(object sender, RoutedEventArgs e)
        {
            if (_splitBillSecondList.Count == 0)
            {
                ShowInAppAlert("Bo'lingan Qism Bo'sh", "To'lash uchun kamida bitta taomni o'ng tomonga o'tkazing.", "⚠️", "#FEF3C7", "Tushundim");
                return;
            }

            // Asosiy stol savatida faqat 1-qism qoldiriladi
            if (_sourceCart != null)
            {
                // The original cart is cleared and refilled with the left-hand copies, so it ends
                // up holding new objects rather than the ones it started with.
                _sourceCart.Clear();
                foreach (var item in _splitBillPrimaryList)
                {
                    _sourceCart.Add(item);
                }
            }

            // 2-qismni (Split Part 2) yangi to'lov uchun ajratib saqlash
            List<OrderItem> splitPart2 = new List<OrderItem>(_splitBillSecondList);

            this.Visibility = Visibility.Collapsed;
            // The split is logged with the table number, or "Stol" when no table is stored.
            DatabaseService.LogSecurityEvent(_employeeName, _employeeRole, "ORDER_SPLIT", _selectedTable != null ? _selectedTable.Number : "Stol",
                $"Hisob bo'lindi: 2-qism to'lovga yuborildi ({splitPart2.Count} ta taom)", "Mijoz talabi bilan alohida to'landi", _employeeName);

            // CartUpdated is raised first, so handlers of PaySecondRequested find the reduced cart
            // already in place.
            CartUpdated?.Invoke(); // Asosiy stol savatini yangilash

            // 2-qismni to'lovga yuborish
            PaySecondRequested?.Invoke(splitPart2);
        }

        private void BtnMoveSplitToNewTable_Click(object sender, RoutedEventArgs e)
        {
            if (_splitBillSecondList.Count == 0)
            {
                ShowInAppAlert("Bo'lingan Qism Bo'sh", "Ko'chirish uchun taomlarni o'ng tomonga o'tkazing.", "⚠️", "#FEF3C7", "Tushundim");
                return;
            }

            // Bo'sh stol topish (birinchi bo'sh stol)
            RestaurantTable emptyTable = _allTables?.FirstOrDefault(t => t.Status == TableStatus.Free && t.Id != _selectedTable.Id);
            // The target is the first Free table in the list other than the current one; a null
            // table list also ends here.
            if (emptyTable == null)
            {
                ShowInAppAlert("Bo'sh Stol Yo'q", "Bo'lingan taomlarni ko'chirish uchun bo'sh stol topilmadi.", "🛑", "#FEE2E2", "Tushundim");
                return;
            }

            string sourceNumber = _selectedTable.Number;
            string destNumber = emptyTable.Number;

            // 1-qism asosiy stol savatida saqlansin
            if (_sourceCart != null)
            {
                _sourceCart.Clear();
                foreach (var p1 in _splitBillPrimaryList) _sourceCart.Add(p1);
            }

            // 2-qism bo'sh stol savatiga ko'chirilsin
            List<OrderItem> moveItems = new List<OrderItem>(_splitBillSecondList);
            // The new table's cart is a snapshot list of the right-hand items, and its total is
            // built from that list at the same rate as the split view.
            emptyTable.CartItems = moveItems;

            decimal newTotal = SplitBillService.CalculateSubtotal(emptyTable.CartItems);
            decimal serviceFee = SplitBillService.CalculateServiceFee(newTotal, _serviceFeeRate);
            emptyTable.TotalAmount = SplitBillService.CalculateGrandTotal(newTotal, serviceFee, 0);
            // The target is marked occupied by the current employee with a guest count of 1 before
            // it is saved.
            emptyTable.Status = TableStatus.Occupied;
            emptyTable.WaiterName = _employeeName;
            emptyTable.GuestCount = 1;

            // Only the new table's order is saved here; the change to the source cart reaches the
            // host through CartUpdated.
            DatabaseService.SaveActiveTableOrder(emptyTable);
            DatabaseService.LogSecurityEvent(_employeeName, _employeeRole, "TABLE_SPLIT_TRANSFER", $"{sourceNumber} ➡️ {destNumber}",
                $"{moveItems.Count} ta taom yangi stolga ajratib ko'chirildi ({emptyTable.TotalAmount:N0} so'm)", "Hisob bo'linib boshqa stolga ko'chirildi", _employeeName);

            this.Visibility = Visibility.Collapsed;

            CartUpdated?.Invoke(); // Asosiy stol savatini yangilash
            // The host receives the new table and the moved items after the source cart has
            // already been refreshed.
            MoveToNewTableRequested?.Invoke(emptyTable, moveItems);

            ShowInAppAlert("Ajratib Ko'chirildi", $"'{sourceNumber}' stolidan {moveItems.Count} ta taom ajratilib, '{destNumber}' stoliga muvaffaqiyatli ko'chirildi!", "🔀", "#EFF6FF", "Ajoyib");
        }

        private void BtnPrintSplitPrechecks_Click(object sender, RoutedEventArgs e)
        {
            if (_splitBillSecondList.Count == 0)
            {
                ShowInAppAlert("Bo'lingan Qism Bo'sh", "2 ta pre-chek chiqarish uchun taomlarni ikkiga bo'ling.", "⚠️", "#FEF3C7", "Tushundim");
                return;
            }

            string stolNumber = _selectedTable != null ? _selectedTable.Number : "Stol";
            string waiter = _selectedTable != null ? _selectedTable.WaiterName : _employeeName;

            // Each part gets its own pre-check, numbered 1 and 2 out of 2, built from its own list
            // at the same service rate.
            string receiptText1 = SplitBillService.FormatSplitPreCheck(stolNumber, waiter, 1, 2, _splitBillPrimaryList, _serviceFeeRate, 0, ReceiptFormatter.DefaultLineWidth, "OBTETRO RESTORAN");
            string receiptText2 = SplitBillService.FormatSplitPreCheck(stolNumber, waiter, 2, 2, _splitBillSecondList, _serviceFeeRate, 0, ReceiptFormatter.DefaultLineWidth, "OBTETRO RESTORAN");

            PrinterDevice defaultPos = DatabaseService.GetDefaultCashierPrinter();

            // Both checks go to the default cashier printer, and the second is sent even if the
            // first one fails.
            bool sentOk1 = PrintService.PrintReceiptText(defaultPos, receiptText1, true, false, false);
            bool sentOk2 = PrintService.PrintReceiptText(defaultPos, receiptText2, true, false, false);

            // The print is logged whether or not sending succeeded.
            DatabaseService.LogSecurityEvent(_employeeName, _employeeRole, "SPLIT_PRECHECK_PRINT", stolNumber, "2 ta alohida pre-chek chop etildi", "Hisob bo'lingan pre-chek", _employeeName);

            // Success is reported only when both sends return true.
            if (sentOk1 && sentOk2)
                ShowInAppAlert("Pre-Cheklar Chop Etildi", $"Stol {_selectedTable.Number} uchun 2 ta bo'lingan pre-chek printerga yuborildi.", "🧾", "#F0FDF4", "Tushundim");
            else
                ShowInAppAlert("Chop Etish Xabari", $"Stol {_selectedTable.Number} uchun bo'lingan pre-cheklar printerga yuborilmadi. Printerni tekshiring.", "⚠️", "#FEF3C7", "Tushundim");
        }
    }
}
