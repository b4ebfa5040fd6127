/*
 * Runs the order side of the main window, from opening a table to adding menu products, editing
 * cart lines, sending lines to kitchen printers, the pre-check lock, table transfer, discount,
 * customer bonus and unlock notifications. Modal events are wired here to handlers that change the
 * shared `_cart`, `_table` and per-order discount and customer fields. Most changes end in
 * `CartChanged`, which writes the cart back to the table, saves it and redraws the totals. Modal
 * close events call `UpdateOrderView` so the order panel is redrawn after a cancel. A table in
 * PreCheck status blocks adding and editing. Lines already sent to the kitchen cannot have
 * quantity or modifiers changed, and removing them needs a manager PIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;
using AlteDex.Services;
using AlteDex.Views.Modals;

namespace AlteDex
{
    /// <summary>
    /// Stolni ochish, menyu, savat, oshxona, pre-chek, ko'chirish, bo'lish, chegirma, mijoz va bildirishnomalar.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Full product list; category buttons filter this in-memory list instead of reloading it.
        /// </summary>
        private List<Product> _products = new List<Product>();
        /// <summary>
        /// These two fields are set together in `BtnItemModifiers_Click` just before the modal
        /// opens. The `CloseRequested` handler reads them to put the captured price back on the
        /// same row.
        /// </summary>
        private OrderItem _modifiersItem;         // ModifiersModal ochilgan qator
        private decimal _modifiersPriceBefore;    // va uning ochilgandagi qo'shimcha narxi

        /// <summary>
        /// Called once from the constructor. Subscribing a second time would make every handler run
        /// twice.
        /// </summary>
        private void WireOrderEvents()
        {
            ReservationModal.ShowAlert = AlertConfirmModal.ShowAlert;
            SplitBillModal.ShowAlert = AlertConfirmModal.ShowAlert;

            GuestCountModal.GuestCountConfirmed += GuestCountModal_GuestCountConfirmed;
            // Passes the logged-in employee's name and role, so it relies on `_employee` having
            // been set by login.
            GuestCountModal.ReservationRequested += t => ReservationModal.Open(t, _employee.Name, _employee.Role);
            GuestCountModal.Closed += UpdateOrderView;
            ReservationModal.ReservationSaved += (t, r) => RefreshFloor();
            ReservationModal.CloseRequested += RefreshFloor;

            WeightModal.WeightConfirmed += WeightModal_WeightConfirmed;
            WeightModal.Closed += UpdateOrderView;
            // The modal only reports the value. The handler writes it onto the row and
            // `CartChanged` saves it.
            ItemQuantityModal.QuantityConfirmed += (item, q) => { item.Quantity = q; CartChanged(); };
            ItemQuantityModal.Closed += UpdateOrderView;
            ItemNotesModal.NoteSaved += (item, note) => { item.Notes = note; CartChanged(); };
            ItemNotesModal.Closed += UpdateOrderView;
            // On save the modal's changes stay on the item and are saved. Only the close path puts
            // the earlier price back.
            ModifiersModal.ModifiersSaved += item => CartChanged();
            ModifiersModal.CloseRequested += () => { _modifiersItem.ModifierExtraPrice = _modifiersPriceBefore; UpdateOrderView(); }; // modal narxni item ustida o'zgartiradi: yopilsa avvalgi narx qaytadi
            UnsentDraftAlertModal.ActionCompleted += UnsentDraftAlertModal_ActionCompleted;
            UnsentDraftAlertModal.Closed += UpdateOrderView;

            // Opening the order first loads `_table`, `_cart` and the stored discount and
            // customer, so payment starts on that table's data.
            PrecheckActionModal.CheckoutRequested += t => { OpenOrder(t); StartPayment(null); };
            PrecheckActionModal.UnlockRequested += PrecheckActionModal_UnlockRequested;
            // Sends the unlock request as a notification with an empty reason. A cashier approves
            // it through `NotificationsDrawer_ApproveRequested`.
            PrecheckActionModal.RequestUnlockRequested += t => NotificationService.RequestTableUnlock(t.Number, _employee.Name, "");
            PrecheckActionModal.Closed += RefreshFloor;

            TableTransferModal.TableSelected += TableTransferModal_TableSelected;
            TableTransferModal.Closed += UpdateOrderView;
            SplitBillModal.CartUpdated += CartChanged;
            SplitBillModal.PaySecondRequested += StartPayment;
            // Only the floor is redrawn here.
            SplitBillModal.MoveToNewTableRequested += (t, items) => RefreshFloor();
            SplitBillModal.CloseRequested += UpdateOrderView;

            DiscountModal.DiscountApplied += DiscountModal_DiscountApplied;
            // Reset clears both the amount and its reason, then saves so the stored extras for the
            // table are cleared too.
            DiscountModal.DiscountReset += () => { _discount = 0; _discountReason = null; CartChanged(); };
            DiscountModal.Closed += UpdateOrderView;
            CustomerBonusModal.CustomerAttached += (c, bonus) => { _customer = c; _bonus = bonus; CartChanged(); };
            CustomerBonusModal.CustomerDetached += () => { _customer = null; _bonus = 0; CartChanged(); };

            // `BeginInvoke` moves the bell update onto the window's UI thread, so this event can
            // be raised from another thread without touching controls off-thread.
            NotificationService.OnNotificationsUpdated += () => Dispatcher.BeginInvoke(new Action(UpdateBell));
            NotificationsDrawer.ApproveRequested += NotificationsDrawer_ApproveRequested;
            // Rejects with an empty comment and ignores the service's out result.
            NotificationsDrawer.RejectRequested += n => NotificationService.RejectTableUnlock(n.Id, _employee.Name, "", out _);
            NotificationsDrawer.CloseRequested += UpdateBell;
        }

        /// <summary>
        /// `CompleteReservation` must run before the status changes, because it only acts while the
        /// table is still Reserved. Setting Occupied first would leave the reservation open.
        /// </summary>
        private void GuestCountModal_GuestCountConfirmed(RestaurantTable table, int guests)
        {
            CompleteReservation(table);
            table.GuestCount = guests;
            table.Status = TableStatus.Occupied;
            table.WaiterName = _employee.Name;
            table.OpenedAt = DateTime.Now;
            OpenOrder(table);
        }

        /// <summary>Bron qilingan stol egallanganda uning broni yakunlanadi.</summary>
        private static void CompleteReservation(RestaurantTable table)
        {
            // Tables that are not Reserved have nothing to complete. A Reserved table without a
            // stored reservation is also left alone.
            if (table.Status != TableStatus.Reserved) return;
            var res = DatabaseService.GetReservationForTable(table.Id);
            if (res != null) DatabaseService.UpdateReservationStatus(res.Id, "Completed");
        }

        /// <summary>Pre-chek chiqarilgan stol qulflangan: ogohlantiradi va true qaytaradi.</summary>
        private bool PreCheckLocked(RestaurantTable table)
        {
            if (table.Status != TableStatus.PreCheck) return false;
            Alert("Pre-chek chiqarilgan", "Bu stol uchun pre-chek chiqarilgan. Yangi taom qo'shish uchun avval qulfni oching.");
            return true;
        }

        /// <summary>Oshxonaga yuborilgan qatorning miqdori va modifikatorlari o'zgartirilmaydi.</summary>
        private bool SentLocked(OrderItem item)
        {
            if (!item.IsSentToKitchen) return false;
            Alert("Oshxonaga yuborilgan", $"'{item.Name}' oshxonaga yuborilgan, uni o'zgartirib bo'lmaydi. Qo'shimcha porsiyani menyudan yangi qator qilib qo'shing, kamaytirish uchun ✕ (VOID) dan foydalaning.");
            return true;
        }

        // ============================================================
        // MENYU
        // ============================================================
        private void LoadMenu()
        {
            // Replacing `_products` also resets the product list to every available product,
            // dropping any category filter that was active.
            _products = DataService.GetDefaultProducts();
            CategoriesList.ItemsSource = DataService.GetDefaultCategories();
            ProductsList.ItemsSource = _products.Where(p => p.IsAvailable).ToList();
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            // Each category button carries its `Category` in `Tag`. Any other tag is ignored.
            if (!(((Button)sender).Tag is Category cat)) return;
            // The category named "Barchasi" shows every available product whatever its
            // `CategoryId`. Any other category shows only its own available products.
            ProductsList.ItemsSource = _products
                .Where(p => p.IsAvailable && (cat.Name == "Barchasi" || p.CategoryId == cat.Id))
                .ToList();
        }

        private void BtnProduct_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is added without an open table. A PreCheck table shows the lock alert and
            // stops here.
            if (!(((Button)sender).Tag is Product product) || _table == null || PreCheckLocked(_table)) return;
            // Weighed products go through `WeightModal`, which calls back
            // `WeightModal_WeightConfirmed` with no existing row, so a new line is added.
            if (product.IsWeightItem)
            {
                WeightModal.Open(product);
                return;
            }

            // A tap merges only into an unsent plain line of the same product, with no notes and
            // no modifier price. Example: two taps on a fresh product give one line with quantity
            // 2. If that line was already sent or has a note, the second tap adds a new line with
            // quantity 1.
            var line = _cart.FirstOrDefault(i => !i.IsSentToKitchen && i.Product != null && i.Product.Id == product.Id
                                                 && !i.HasNotes && i.ModifierExtraPrice == 0);
            if (line != null) line.Quantity++;
            else _cart.Add(new OrderItem { Product = product });
            CartChanged();
        }

        /// <summary>
        /// `existing` is the row passed in from `BtnItemQuantity_Click` when a weighed line is
        /// edited. Only its weight changes and no new line is added.
        /// </summary>
        private void WeightModal_WeightConfirmed(Product product, decimal kg, decimal total, OrderItem existing)
        {
            if (existing != null) existing.WeightKg = kg;
            else _cart.Add(new OrderItem { Product = product, WeightKg = kg });
            CartChanged();
        }

        // ============================================================
        // SAVAT QATORLARI
        // ============================================================
        private static OrderItem ItemOf(object sender) => ((FrameworkElement)sender).DataContext as OrderItem;

        private void BtnItemQuantity_Click(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            if (item == null || PreCheckLocked(_table) || SentLocked(item)) return;
            // Weighed lines edit their kilograms through `WeightModal` with the row attached.
            // Counted lines edit their quantity.
            if (item.IsWeightItem) WeightModal.Open(item.Product, item.WeightKg, item);
            else ItemQuantityModal.Open(item);
        }

        private void BtnItemNotes_Click(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            // Notes can still be edited on lines already sent to the kitchen, since only the
            // pre-check lock is checked here.
            if (item != null && !PreCheckLocked(_table)) ItemNotesModal.Open(item);
        }

        private void BtnItemModifiers_Click(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            if (item == null || PreCheckLocked(_table) || SentLocked(item)) return;
            // Captured before opening so a cancelled modal can put back the modifier price the row
            // had at this moment.
            _modifiersItem = item;
            _modifiersPriceBefore = item.ModifierExtraPrice;
            ModifiersModal.Open(item);
        }

        private void BtnItemRemove_Click(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            if (item == null || _table == null || PreCheckLocked(_table)) return;
            // Unsent lines are removed at once with no authorization.
            if (!item.IsSentToKitchen)
            {
                _cart.Remove(item);
                CartChanged();
                return;
            }

            // The table is captured now so the ticket and log use the table that was open when the
            // PIN prompt was shown.
            var table = _table;
            ManagerAuthModal.PromptManagerPin("Taomni bekor qilish (VOID)",
                $"'{item.Name}' oshxonaga yuborilgan. Bekor qilish uchun menejer ruxsati kerak.",
                (manager, reason) =>
                {
                    // Runs only after a manager approves. The line is removed and saved before the
                    // void ticket prints, so the removal does not depend on the print result.
                    _cart.Remove(item);
                    CartChanged();
                    // A line with no product uses category 0 to look up its printer.
                    var printer = DatabaseService.GetPrinterForCategory(item.Product != null ? item.Product.CategoryId : 0);
                    Print(printer, ReceiptFormatter.FormatKitchenVoidTicket(table.Number, table.WaiterName, manager.Name, item.Name, item.Quantity, reason));
                    DatabaseService.LogSecurityEvent(_employee.Name, _employee.Role, "KITCHEN_VOID", table.Number,
                        $"{item.Name} ({item.DisplayQuantityText}) bekor qilindi", reason, manager.Name);
                });
        }

        // ============================================================
        // OSHXONAGA YUBORISH
        // ============================================================
        private void BtnSendToKitchen_Click(object sender, RoutedEventArgs e)
        {
            SendToKitchen();
        }

        /// <summary>
        /// Yuborilmagan taomlarni toifa printerlari bo'yicha guruhlab chop etadi; chop etilganlari "oshxonada" bo'ladi.
        /// </summary>
        private void SendToKitchen()
        {
            if (_table == null) return;
            // Every unsent line is paired with its category printer, then grouped by printer Id.
            // Lines whose lookup gives no printer share key 0 and end up on one ticket.
            var groups = _cart.Where(i => !i.IsSentToKitchen)
                .Select(i => new { Item = i, Printer = DatabaseService.GetPrinterForCategory(i.Product != null ? i.Product.CategoryId : 0) })
                .GroupBy(x => x.Printer != null ? x.Printer.Id : 0);
            foreach (var group in groups)
            {
                var items = group.Select(x => x.Item).ToList();
                string text = ReceiptFormatter.FormatKitchenTicket(_table.Number, _table.WaiterName, items, _table.GuestCount);
                // Only the lines of a group whose print succeeded are marked sent. Example: with a
                // kitchen and a bar printer, if the bar printer fails the kitchen lines are marked
                // sent, the bar lines stay unsent, and the next send retries only those.
                if (Print(group.First().Printer, text))
                    foreach (var item in items) item.IsSentToKitchen = true;
            }
            // Saves the new `IsSentToKitchen` flags with the table order.
            CartChanged();
        }

        private void UnsentDraftAlertModal_ActionCompleted(UnsentDraftAction action, object whereTo)
        {
            // Stay keeps the order open and drops the requested navigation.
            if (action == UnsentDraftAction.Stay) return;
            if (action == UnsentDraftAction.Discard)
            {
                // `ToList` copies the unsent lines first, because removing from `_cart` while
                // enumerating it would throw.
                foreach (var item in _cart.Where(i => !i.IsSentToKitchen).ToList()) _cart.Remove(item);
                CartChanged();
            }
            else
            {
                // Lines whose printer fails stay unsent, but navigation still goes ahead below.
                SendToKitchen();
            }
            // Continues to the destination first passed to `LeaveOrder`: another table, logout or
            // the floor.
            Proceed(whereTo);
        }

        // ============================================================
        // PRE-CHEK
        // ============================================================
        private void BtnPreCheck_Click(object sender, RoutedEventArgs e)
        {
            // An empty cart gets no pre-check.
            if (_table == null || _cart.Count == 0) return;
            // Totals are read from the computed properties at print time, so the pre-check matches
            // the amounts shown on screen.
            string text = ReceiptFormatter.FormatPreCheck(_table.Number, _table.WaiterName, _cart, Subtotal, ServiceFee, Discount, Payable,
                _table.GuestCount, ReceiptFormatter.DefaultLineWidth, TenantContext.Current.TenantName, "", "", "", _customer);
            PrintToCashier(text);
            // The status changes to PreCheck whatever `PrintToCashier` returned.
            _table.Status = TableStatus.PreCheck;
            // Saves the new status with the order and redraws the title, which includes the status
            // text.
            CartChanged();
            NotificationService.AddNotification($"{_table.Number} — Pre-chek", $"Pre-chek chiqarildi: {Payable:N0} so'm",
                NotificationType.PreCheck, _table.Number, _table.WaiterName);
        }

        private void PrecheckActionModal_UnlockRequested(RestaurantTable table)
        {
            // Unlocking needs a manager PIN. After approval the order opens at once so items can
            // be added.
            ManagerAuthModal.PromptManagerPin("Pre-chekni ochish", $"{table.Number} stoliga yangi taom qo'shish uchun pre-chek qulfini ochish.",
                (manager, reason) =>
                {
                    UnlockTable(table, reason, manager.Name);
                    OpenOrder(table);
                });
        }

        /// <summary>
        /// Shared by the manager-PIN path and the approved-notification path. The status goes back
        /// to Occupied, is saved, and the event is logged with the reason and whoever authorized
        /// it.
        /// </summary>
        private void UnlockTable(RestaurantTable table, string reason, string authorizedBy)
        {
            table.Status = TableStatus.Occupied;
            DatabaseService.SaveActiveTableOrder(table);
            DatabaseService.LogSecurityEvent(_employee.Name, _employee.Role, "PRECHEK_BEKOR", table.Number,
                "Pre-chek qulfi ochildi", reason, authorizedBy);
            RefreshFloor();
        }

        // ============================================================
        // BILDIRISHNOMALAR
        // ============================================================
        private void UpdateBell()
        {
            TxtBell.Text = $"🔔 {NotificationService.GetUnreadCount()}";
        }

        private void BtnBell_Click(object sender, RoutedEventArgs e)
        {
            NotificationsDrawer.Toggle();
        }

        private void NotificationsDrawer_ApproveRequested(NotificationItem n)
        {
            // Only employees who can settle payments can approve an unlock request.
            if (!_employee.CanSettlePayment)
            {
                Alert("Ruxsat yo'q", "So'rovni faqat kassir yoki administrator tasdiqlay oladi.");
                return;
            }
            // The local table is changed only when the service accepts the approval. Tables are
            // matched by number, and if none matches nothing is unlocked here.
            if (!NotificationService.ApproveTableUnlock(n.Id, _employee.Name, out _)) return;
            var table = _tables.FirstOrDefault(t => t.Number == n.TableNumber);
            if (table != null) UnlockTable(table, n.Reason, _employee.Name);
        }

        // ============================================================
        // KO'CHIRISH, BO'LISH, CHEGIRMA, MIJOZ
        // ============================================================
        private void BtnTransfer_Click(object sender, RoutedEventArgs e)
        {
            // A transfer needs a non-empty cart, and the source must not be pre-check locked.
            if (_table != null && _cart.Count > 0 && !PreCheckLocked(_table)) TableTransferModal.Open(_table, _tables, Payable);
        }

        private void TableTransferModal_TableSelected(RestaurantTable target)
        {
            var source = _table;
            // Moving to the same table, or onto a table locked by a pre-check, is refused.
            // Completing the target's reservation happens before its status becomes Occupied.
            if (source == null || target == source || PreCheckLocked(target)) return;
            CompleteReservation(target);

            // Example: source has 2 guests. An occupied target with 3 guests and its own lines
            // ends with 5 guests, its lines followed by the source lines, and its own `OpenedAt`.
            // A free or reserved target takes 2 guests, only the source lines and the source's
            // `OpenedAt`.
            bool joining = target.Status != TableStatus.Free && target.Status != TableStatus.Reserved;
            target.CartItems = (joining && target.CartItems != null ? target.CartItems : new List<OrderItem>()).Concat(_cart).ToList();
            target.GuestCount = (joining ? target.GuestCount : 0) + source.GuestCount;
            target.WaiterName = source.WaiterName;
            target.OpenedAt = joining ? target.OpenedAt : source.OpenedAt;
            target.Status = TableStatus.Occupied;

            // The source table is freed before the extras are written for the target.
            FreeTable(source);

            // chegirma va mijoz buyurtma bilan birga ko'chadi; band stolning o'z chegirmasi qo'shiladi, o'z mijozi (bonusi bilan) qoladi
            if (joining && _orderExtras.TryGetValue(target.Id, out var own))
                _orderExtras[target.Id] = (own.Discount + _discount, own.Reason ?? _discountReason, own.Customer ?? _customer, own.Customer != null ? own.Bonus : _bonus);
            else
                _orderExtras[target.Id] = (_discount, _discountReason, _customer, _bonus);
            // `OpenOrder` loads the merged extras into the current fields, then `CartChanged`
            // saves the target with them.
            OpenOrder(target);
            CartChanged();
        }

        private void BtnSplit_Click(object sender, RoutedEventArgs e)
        {
            // The split modal gets the live cart and the service fee rate, and reports back
            // through `CartUpdated` and `PaySecondRequested`.
            if (_table != null) SplitBillModal.Open(_table, _cart, _serviceFeeRate, _employee.Name, _employee.Role, _tables);
        }

        private void BtnDiscount_Click(object sender, RoutedEventArgs e)
        {
            if (_table == null) return;
            // Admins open the discount with their own name as authorizer. Others need a manager
            // PIN, and the manager's name is recorded instead.
            if (_employee.IsAdmin)
            {
                DiscountModal.Open(Subtotal, _discount, _discountReason, _employee.Name);
                return;
            }
            ManagerAuthModal.PromptManagerPin("Chegirma berish", "Chegirma berish uchun menejer ruxsati kerak.",
                (manager, reason) => DiscountModal.Open(Subtotal, _discount, _discountReason, manager.Name), "Chegirma");
        }

        private void DiscountModal_DiscountApplied(decimal amount, string reason, string authorizedBy)
        {
            _discount = amount;
            _discountReason = reason;
            // "-" stands in the table field of the log when a discount arrives with no open table.
            DatabaseService.LogSecurityEvent(_employee.Name, _employee.Role, "CHEGIRMA", _table != null ? _table.Number : "-",
                $"Chegirma: {amount:N0} so'm", reason, authorizedBy);
            CartChanged();
        }

        private void BtnCustomer_Click(object sender, RoutedEventArgs e)
        {
            // The bonus limit is offered against the total before any bonus, so the current bonus
            // does not shrink its own ceiling.
            if (_table != null) CustomerBonusModal.Open(_customer, PayableBeforeBonus, _bonus);
        }
    }
}
