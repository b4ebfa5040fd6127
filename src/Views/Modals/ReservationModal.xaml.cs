/*
 * Collects a guest reservation for one table. Open fills the form with defaults and remembers the
 * table, and the save button checks the input, stores a TableReservation, marks the table object
 * as reserved and logs a security event. The remembered table is the modal's pending state: it is
 * cleared on close and after a save, so later save clicks do nothing until Open is called again.
 * Hosts learn the outcome through ReservationSaved and CloseRequested, and can route alerts
 * through ShowAlert.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class ReservationModal : UserControl
    {
        public event Action<RestaurantTable, TableReservation> ReservationSaved;
        public event Action CloseRequested;

        private RestaurantTable _pendingReservationTable = null;
        private string _employeeName = "Xodim";
        private string _employeeRole = "Kassa";

        public ReservationModal()
        {
            InitializeComponent();
        }

        public void Open(RestaurantTable table, string empName, string empRole)
        {
            // A null table leaves the modal hidden and its previous state untouched.
            if (table == null) return;
            _pendingReservationTable = table;
            _employeeName = empName ?? "Xodim";
            _employeeRole = empRole ?? "Kassa";

            TxtReservationModalTitle.Text = $"📅 {table.Number} ({table.Zone}) — Stolni Bron Qilish";
            TxtResGuestName.Text = "";
            TxtResPhone.Text = "+998 ";
            // A table with no positive capacity gets a default of 4 guests.
            TxtResGuestCount.Text = table.Capacity > 0 ? table.Capacity.ToString() : "4";
            TxtResTime.Text = DateTime.Now.AddHours(2).ToString("HH:mm"); // Default 2 hours later
            TxtResDeposit.Text = "0";
            TxtResNotes.Text = "";

            this.Visibility = Visibility.Visible;
        }

        private void BtnCloseReservation_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            _pendingReservationTable = null;
            CloseRequested?.Invoke();
        }

        private void ShowInAppAlert(string title, string message, string icon = "ℹ️", string iconBg = "#F0FAF9", string btnText = "Tushundim")
        {
            // Without a host-supplied ShowAlert the alert falls back to a plain MessageBox, which
            // drops the icon, colour and button text.
            if (ShowAlert != null)
                ShowAlert.Invoke(title, message, icon, iconBg, btnText);
            else
                MessageBox.Show(message, title);
        }

        /// <summary>
        /// Assigned by the host; its arguments are title, message, icon, background colour and
        /// button text, in that order.
        /// </summary>
        public Action<string, string, string, string, string> ShowAlert;

        private void BtnSaveReservation_Click(object sender, RoutedEventArgs e)
        {
            if (_pendingReservationTable == null) return;

            string guestName = TxtResGuestName.Text?.Trim() ?? "";
            if (string.IsNullOrEmpty(guestName))
            {
                ShowInAppAlert("Ism Kiritilmadi", "Iltimos, bron qilayotgan mehmon ismini kiriting.", "⚠️", "#FEF3C7", "Tushundim");
                return;
            }

            string phone = TxtResPhone.Text?.Trim() ?? "";
            int guestCount = 2;
            // A failed parse sets guestCount to 0, so text such as "abc" ends up as the default 2,
            // as do zero and negative numbers.
            int.TryParse(TxtResGuestCount.Text, out guestCount);
            if (guestCount <= 0) guestCount = 2;

            decimal deposit = 0;
            // An unparsable deposit leaves 0.
            decimal.TryParse(TxtResDeposit.Text, out deposit);

            // Parse time
            DateTime reservedFor = DateTime.Now.AddHours(2);
            // A time such as 18:30 is placed on today's date; if that moment has already passed
            // (for example, it is now 20:00), it moves to 18:30 tomorrow. Unparsable text keeps
            // the two-hours-ahead default.
            if (TimeSpan.TryParse(TxtResTime.Text, out TimeSpan ts))
            {
                reservedFor = DateTime.Today.Add(ts);
                if (reservedFor < DateTime.Now) reservedFor = reservedFor.AddDays(1);
            }

            // Save reservation to database
            var reservation = new TableReservation
            {
                TableId = _pendingReservationTable.Id,
                TableNumber = _pendingReservationTable.Number,
                GuestName = guestName,
                Phone = phone,
                GuestCount = guestCount,
                ReservedFor = reservedFor,
                DepositAmount = deposit,
                Notes = TxtResNotes.Text?.Trim() ?? "",
                Status = "Active",
                CreatedBy = _employeeName,
                CreatedAt = DateTime.Now
            };

            // The reservation is stored before the table object changes, so the table is marked
            // reserved only after this call returns.
            DatabaseService.SaveReservation(reservation);

            // Set table UI state to Reserved
            _pendingReservationTable.Status = TableStatus.Reserved;
            // These lines copy the saved values onto the in-memory table object; the notes come
            // from the reservation, already trimmed, rather than from the text box again.
            _pendingReservationTable.GuestCount = guestCount;
            _pendingReservationTable.ReservationGuestName = guestName;
            _pendingReservationTable.ReservationPhone = phone;
            _pendingReservationTable.ReservationTime = reservedFor;
            _pendingReservationTable.ReservationDeposit = deposit;
            _pendingReservationTable.ReservationNotes = reservation.Notes;

            // Log security event
            DatabaseService.LogSecurityEvent(_employeeName, _employeeRole, "RESERVATION_CREATED", 
                _pendingReservationTable.Number, $"{guestName} ({guestCount} kishi) • Zaklad: {deposit:N0} so'm", 
                "Mehmon oldindan bron qildi", _employeeName);

            // The table is kept in a local because the field is cleared before ReservationSaved
            // fires; clearing it also makes a repeated save click stop at the guard at the top.
            var savedTable = _pendingReservationTable;
            this.Visibility = Visibility.Collapsed;
            _pendingReservationTable = null;

            ReservationSaved?.Invoke(savedTable, reservation);
            ShowInAppAlert("Stol Bron Qilindi", $"{reservation.TableNumber} {guestName} uchun muvaffaqiyatli bron qilindi!\nVaqt: {reservedFor:HH:mm}", "📅", "#F5F3FF", "Ajoyib");
        }
    }
}
