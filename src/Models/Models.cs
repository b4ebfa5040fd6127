using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace AlteDex.Models
{
    /// <summary>
    /// Restoran zali stoli (band/BO'SH holati)
    /// </summary>
    public class TableReservation
    {
        public int    Id             { get; set; }
        public int    TableId        { get; set; }
        public string TableNumber    { get; set; }
        public string GuestName      { get; set; }
        public string Phone          { get; set; }
        public int    GuestCount     { get; set; } = 2;   // kutilayotgan mehmonlar
        /// <summary>
        /// Defaults are taken from local time when the object is constructed. A deserializer or
        /// initializer that sets these properties replaces them.
        /// </summary>
        public DateTime ReservedFor  { get; set; } = DateTime.Now.AddHours(1); // kerakli vaqt
        public decimal DepositAmount { get; set; } = 0;   // zaklad summasi
        public string Notes          { get; set; }
        public string Status         { get; set; } = "Active"; // Active / Cancelled / Completed
        public string CreatedBy      { get; set; }
        public DateTime CreatedAt    { get; set; } = DateTime.Now;

        /// <summary>
        /// The format has no year, so the same day and time in different years look identical.
        /// </summary>
        public string FormattedTime    => ReservedFor.ToString("dd.MM HH:mm");
        public string FormattedDeposit => $"{DepositAmount:N0} so'm";
        public bool   HasDeposit       => DepositAmount > 0;
        /// <summary>
        /// The deposit part is added only when DepositAmount &gt; 0.
        /// </summary>
        public string DisplaySummary   =>
            $"{GuestName} ({GuestCount} kishi) • {FormattedTime}" +
            (HasDeposit ? $" • Zaklad: {FormattedDeposit}" : "");
    }

    public class OrderItem : INotifyPropertyChanged
    {
        private decimal _modifierExtraPrice = 0;
        private int     _quantity = 1;
        private decimal _weightKg = 0;
        private bool    _isSentToKitchen = false;
        private string  _notes = "";

        /// <summary>
        /// Assigning Product raises no change notification. Name, BasePrice, Price and the totals
        /// refresh in bound views only when another setter announces them.
        /// </summary>
        public Product Product { get; set; }
        public string Name => Product?.Name ?? "";
        public decimal BasePrice => Product?.Price ?? 0;

        public decimal ModifierExtraPrice
        {
            get => _modifierExtraPrice;
            // Price, Total and the formatted texts are computed, so they raise no notification of
            // their own. Any new property derived from the modifier price must be added to this
            // list, or bindings will show stale values.
            set
            {
                if (_modifierExtraPrice != value)
                {
                    _modifierExtraPrice = value;
                    OnPropertyChanged(nameof(ModifierExtraPrice));
                    OnPropertyChanged(nameof(Price));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(FormattedPrice));
                    OnPropertyChanged(nameof(FormattedTotal));
                    OnPropertyChanged(nameof(FormattedUnitPrice));
                    OnPropertyChanged(nameof(DisplayAmountText));
                }
            }
        }

        public decimal Price => BasePrice + _modifierExtraPrice;

        public int GuestNumber { get; set; }

        /// <summary>Quantity (for regular items)</summary>
        public int Quantity
        {
            get => _quantity;
            set
            {
                if (_quantity != value)
                {
                    _quantity = value;
                    OnPropertyChanged(nameof(Quantity));
                    OnPropertyChanged(nameof(DisplayQuantityText));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(FormattedTotal));
                    OnPropertyChanged(nameof(DisplayAmountText));
                }
            }
        }

        /// <summary>Weight in KG (for weight-based items like meat, beans)</summary>
        public decimal WeightKg
        {
            get => _weightKg;
            // A weight going from 0 to above 0 switches DisplayQuantityText from "x{Quantity}" to
            // kg. That is why the quantity texts are raised here as well.
            set
            {
                if (_weightKg != value)
                {
                    _weightKg = value;
                    OnPropertyChanged(nameof(WeightKg));
                    OnPropertyChanged(nameof(WeightGrams));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(FormattedTotal));
                    OnPropertyChanged(nameof(DisplayAmountText));
                    OnPropertyChanged(nameof(DisplayQuantityText));
                    OnPropertyChanged(nameof(FormattedQuantity));
                }
            }
        }

        /// <summary>Weight in grams (for display)</summary>
        public decimal WeightGrams => Math.Round(_weightKg * 1000);

        /// <summary>Is this a weight-based product?</summary>
        public bool IsWeightItem => Product?.IsWeightItem == true;

        /// <summary>Calculated total based on quantity or weight</summary>
        public decimal Total
        {
            get
            {
                // A weight item with WeightKg still 0 falls back to Price * Quantity, and Quantity
                // defaults to 1. An unweighed item is therefore priced as one whole unit, not as
                // zero.
                if (IsWeightItem && WeightKg > 0)
                {
                    // price is per KG, weight is in KG → no /1000
                    return Math.Round(Price * WeightKg);
                }
                // Zero or negative quantities pass through unchanged.
                return Price * Quantity;
            }
        }

        /// <summary>
        /// N0 uses the current culture's group separator and rounds to whole units for display
        /// only.
        /// </summary>
        public string FormattedPrice => $"{Price:N0}";
        public string FormattedTotal => $"{Total:N0} so'm";
        public string FormattedUnitPrice
        {
            get
            {
                if (IsWeightItem)
                    return $"{Price:N0} so'm/kg";
                return $"{Price:N0} so'm";
            }
        }

        /// <summary>Display text for quantity (adapts for weight items)</summary>
        public string DisplayQuantityText
        {
            get
            {
                if (IsWeightItem && WeightKg > 0)
                    return WeightKg.ToString("0.###", CultureInfo.InvariantCulture) + " kg";
                return $"x{Quantity}";
            }
        }

        /// <summary>Backward compat</summary>
        public string FormattedQuantity => DisplayQuantityText;

        /// <summary>TiMi-style display text for amount (large)</summary>
        public string DisplayAmountText => $"{Total:N0} so'm";

        /// <summary>Indicates whether this item has been sent to the kitchen (Oshxona).</summary>
        public bool IsSentToKitchen
        {
            get => _isSentToKitchen;
            set { if (_isSentToKitchen != value) { _isSentToKitchen = value; OnPropertyChanged(nameof(IsSentToKitchen)); OnPropertyChanged(nameof(KitchenBadge)); } }
        }

        public string KitchenBadge => _isSentToKitchen ? "🍳 Oshxonada" : "";

        /// <summary>Optional per-item notes entered by waiter (e.g. "kam achchiq", "salat uchun").</summary>
        public string Notes
        {
            get => _notes;
            set { if (_notes != value) { _notes = value; OnPropertyChanged(nameof(Notes)); OnPropertyChanged(nameof(HasNotes)); OnPropertyChanged(nameof(DisplayNotesText)); } }
        }

        /// <summary>
        /// Whitespace-only notes still count as notes and show the badge.
        /// </summary>
        public bool HasNotes => !string.IsNullOrEmpty(_notes);
        public string DisplayNotesText => string.IsNullOrEmpty(_notes) ? "" : $"💬 {_notes}";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This is safe to call with no subscribers. Handlers run synchronously on the setter's
        /// thread.
        /// </summary>
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Restaurant table with status tracking
    /// </summary>
    public class RestaurantTable
    {
        public int Id { get; set; }
        public string Number { get; set; }        // "Stol-1", "Stol-2"
        public string Zone { get; set; }          // "Zal", "Verandа", "VIP"
        public int Capacity { get; set; }         // Max people
        public TableStatus Status { get; set; }
        public string WaiterName { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime? OpenedAt { get; set; }
        public List<OrderItem> CartItems { get; set; } = new List<OrderItem>();
        private string _displayAmountText;
        /// <summary>
        /// A value set here overrides the computed text. Setting null or "" brings back
        /// FormattedTotal.
        /// </summary>
        public string DisplayAmountText { get => !string.IsNullOrEmpty(_displayAmountText) ? _displayAmountText : FormattedTotal; set => _displayAmountText = value; }

        /// <summary>Number of guests at this table (UI display)</summary>
        public int GuestCount { get; set; }

        /// <summary>Reservation guest name (kelishi aytilgan mijoz)</summary>
        public string ReservationGuestName { get; set; }

        /// <summary>Reservation phone number</summary>
        public string ReservationPhone { get; set; }

        /// <summary>Reservation time/date</summary>
        public DateTime? ReservationTime { get; set; }

        /// <summary>Reservation deposit amount (test/zaklad)</summary>
        public decimal ReservationDeposit { get; set; } = 0;

        /// <summary>Reservation notes</summary>
        public string ReservationNotes { get; set; }

        public RestaurantTable()
        {
        }

        /// <summary>
        /// The default arm covers Free and any other enum value, all shown as "Bo'sh".
        /// </summary>
        public string StatusText => Status switch
        {
            TableStatus.Occupied => "Band",
            TableStatus.PreCheck => "Pre-chek",
            TableStatus.Reserved => "Bron",
            _                    => "Bo'sh"
        };

        /// <summary>TiMi PerX rang: Band=Moviy, Bron=Yashil, Bo'sh=Oq</summary>
        public string StatusColor => Status switch
        {
            TableStatus.Occupied => "#2563EB",   // Moviy (TiMi PerX)
            TableStatus.PreCheck => "#F59E0B",   // Amber
            TableStatus.Reserved => "#7C3AED",   // Binafsha
            _                    => "#10B981"    // Yashil (bo'sh)
        };

        public string StatusBg => Status switch
        {
            TableStatus.Occupied => "#EFF6FF",   // Moviy fon (TiMi PerX)
            TableStatus.PreCheck => "#FFFBEB",   // Sariq fon
            TableStatus.Reserved => "#F5F3FF",   // Binafsha fon
            _                    => "#F0FDF4"    // Yashil fon (bo'sh)
        };

        /// <summary>
        /// Any amount that is not above zero shows the empty-order label, and that includes
        /// negative totals.
        /// </summary>
        public string FormattedTotal => TotalAmount > 0 ? $"{TotalAmount:N0} so'm" : "Bo'sh (Buyurtma)";

        public string DurationText
        {
            get
            {
                // Free tables, and tables with no OpenedAt, show no duration.
                if (OpenedAt == null || Status == TableStatus.Free) return "";
                // The int cast truncates partial minutes. The floor of 1 makes a table opened just
                // now show "1 daq", and an OpenedAt in the future is clamped to 1 as well.
                var mins = (int)(DateTime.Now - OpenedAt.Value).TotalMinutes;
                if (mins < 1) mins = 1;
                return $"{mins} daq";
            }
        }
    }

    // ════════════════════════════════════════════════════════════════
    // 👨‍🍳 OFITSIANTLAR
    // ════════════════════════════════════════════════════════════════
    public class Employee
    {
        public int    Id        { get; set; }
        public string Name      { get; set; }
        public string Role      { get; set; }           // Display string (Ofitsiant, Kassir, Admin)
        public EmployeeRole RoleType { get; set; }
        public string PinCode   { get; set; }           // "1234"
        public string PinSalt   { get; set; }           // random salt for PIN hashing
        public string AvatarBg  { get; set; }           // #RRGGBB (generated from name)

        public bool IsWaiter   => RoleType == EmployeeRole.Waiter;
        public bool IsCashier  => RoleType == EmployeeRole.Cashier;
        public bool IsAdmin    => RoleType == EmployeeRole.Admin;

        // Permission helpers
        public bool CanSettlePayment  => RoleType == EmployeeRole.Cashier || RoleType == EmployeeRole.Admin;
        public bool CanCloseShift     => RoleType == EmployeeRole.Cashier || RoleType == EmployeeRole.Admin;
        public bool CanManageStaff    => RoleType == EmployeeRole.Admin;

        /// <summary>
        /// This takes the first UTF-16 char and upper-cases it with the current culture. A null or
        /// empty name gives "U".
        /// </summary>
        public string Initial => !string.IsNullOrEmpty(Name) ? Name.Substring(0,1).ToUpper() : "U";
        /// <summary>
        /// The PIN itself is never included in display text.
        /// </summary>
        public string PinDisplay => string.IsNullOrEmpty(PinCode) ? "PIN o'rnatilmagan" : "PIN: ****";
    }

    /// <summary>
    /// Receipt/Check record - saved after each payment
    /// </summary>
    public class Receipt
    {
        public int      Id           { get; set; }
        public string   ReceiptNumber { get; set; }     // e.g., "CHK-20260417-001"
        public string   TableNumber  { get; set; }      // Stol-1, Stol-2
        public string   WaiterName   { get; set; }      // Kim sotdi
        public string   CashierName  { get; set; }      // Kim yakunladi
        public string   PaymentMethod { get; set; }     // Naqd, Karta, Click, Payme
        public decimal  Subtotal     { get; set; }      // Mahsulotlar summasi
        public decimal  ServiceFee   { get; set; }      // Xizmat haqi
        public decimal  GrandTotal   { get; set; }      // Jami
        public decimal  DiscountAmount { get; set; }    // Chegirma summasi
        public int      GuestCount   { get; set; }      // Mehmonlar soni
        public DateTime CreatedAt   { get; set; }       // Check yaratilgan vaqt
        public string   Status       { get; set; }      // "Saqlangan", "Bekor qilingan"
        public int      ShiftId      { get; set; }      // Qaysi smenada saqlangan

        // ── TiMi PerX: To'lov taqsimoti ──
        // Izoh: Receipt-da naqd / karta / onlayn bo'yicha alohida summalar normalizatsiya bilan
        // (agar mixed-to'lov bo'lsa — har biri aks etadi).
        public decimal  CashAmount  { get; set; }       // Naqd
        public decimal  CardAmount  { get; set; }       // Plastik karta
        public decimal  OnlineAmount { get; set; }      // Click / Payme / Uzum

        // ── STAFF SALES ATTRIBUTION ──
        // Kassir "kim nom bilan sotdi" ni tanlashda shu maydonlar to'ldiriladi.
        // Izoh: WaiterName (Kim ofitsiant), CashierName (Kim qabul qildi) -- bu ikkalasi ham
        // STAFF tableside; STAFF kassir (akkaunti) emas. Attribution'a xalaqit bermaydi.
        public int      StaffEmployeeId { get; set; }       // 0 = snapshot yo'q (eski kvitansiyalar)
        public string   StaffEmployeeName { get; set; }     // Display name snapshot (nomi o'zgarsa ham kvitansiya sifatla qoladi)

        // ─── Cancel audit: receipt "Bekor qilish" dialog reason + who ───
        public string   CancelReason { get; set; }          // "Foydalanuvchi bekor qildi", audit line
        public string   CancelledBy  { get; set; }          // Kimning PIN'i bilan holat o'zgardi

        // Izoh: UI badge uchun — ReceiptsPage.IsCancelled-ni MVVM-safe saqlaydi
        public bool IsCancelled => string.Equals(Status, "Bekor qilingan", StringComparison.OrdinalIgnoreCase);
        public string StatusBg => IsCancelled ? "#FEE2E2" : "#F0FDF4";
        public string StatusFg => IsCancelled ? "#DC2626" : "#16A34A";

        public string FormattedTotal => $"{GrandTotal:N0} so'm";
        public string FormattedTime => CreatedAt.ToString("HH:mm:ss");
    }
}
