/*
 * Defines the app's data models: notifications and cash movements that carry their own display
 * text, colors and icons; fixed tenant details; request and response shapes for an API; and a
 * process-wide tenant context. The display helpers are computed on every read from a few stored
 * fields, mostly Type and Status, so changing those fields changes what the UI gets. TenantContext
 * is created once, on first access to Current, and fills itself from a settings store through
 * DatabaseService. SaveToSettings writes its editable fields back under the same keys.
 */
using System;
using System.Collections.Generic;

namespace AlteDex.Models
{
    /// <summary>
    /// Plain data with computed UI properties; none of the helpers store state, so they always
    /// reflect the current Type and Status.
    /// </summary>
    public class NotificationItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
        public NotificationStatus Status { get; set; }
        public string TableNumber { get; set; }
        public string WaiterName { get; set; }
        public string Reason { get; set; }
        public string ResolvedBy { get; set; }
        public DateTime? ResolvedAt { get; set; }
        public string Time { get; set; }
        public bool IsRead { get; set; }

        /// <summary>
        /// Status starts as Info, so the status badge stays collapsed and StatusText is empty until
        /// a caller sets another status. Time is fixed at creation as local hour and minute only,
        /// for example 14:05, and is never refreshed.
        /// </summary>
        public NotificationItem()
        {
            Status = NotificationStatus.Info;
            Time = DateTime.Now.ToString("HH:mm");
        }

        // --- UI Helpers ---
        public bool RequiresAction => Status == NotificationStatus.Pending && (Type == NotificationType.PreCheckUnlockRequest || Type == NotificationType.VoidItemRequest || Type == NotificationType.DiscountRequest);
        /// <summary>
        /// Returns the WPF Visibility names as strings. Only a Pending request of the three request
        /// types shows buttons; a Pending KitchenReady item gets Collapsed.
        /// </summary>
        public string ActionButtonsVisibility => RequiresAction ? "Visible" : "Collapsed";
        /// <summary>
        /// Any status other than Info shows the badge. A status that is not Pending, Approved or
        /// Rejected then falls to the default branches below: empty text on grey.
        /// </summary>
        public string StatusBadgeVisibility => Status != NotificationStatus.Info ? "Visible" : "Collapsed";

        /// <summary>
        /// StatusText, StatusBadgeBg and StatusBadgeFg switch on the same three statuses, so the
        /// badge text and its colors stay matched. A new status needs a case in all three.
        /// </summary>
        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case NotificationStatus.Pending: return "⏳ Kutilmoqda";
                    case NotificationStatus.Approved: return "✅ Ruxsat berildi";
                    case NotificationStatus.Rejected: return "❌ Rad etildi";
                    default: return "";
                }
            }
        }

        public string StatusBadgeBg
        {
            get
            {
                switch (Status)
                {
                    case NotificationStatus.Pending: return "#FEF3C7";
                    case NotificationStatus.Approved: return "#DCFCE7";
                    case NotificationStatus.Rejected: return "#FEE2E2";
                    default: return "#F1F5F9";
                }
            }
        }

        public string StatusBadgeFg
        {
            get
            {
                switch (Status)
                {
                    case NotificationStatus.Pending: return "#B45309";
                    case NotificationStatus.Approved: return "#15803D";
                    case NotificationStatus.Rejected: return "#B91C1C";
                    default: return "#64748B";
                }
            }
        }

        public string Icon
        {
            get
            {
                switch (Type)
                {
                    case NotificationType.PreCheckUnlockRequest: return "🔓";
                    case NotificationType.VoidItemRequest: return "🗑\uFE0F";
                    case NotificationType.DiscountRequest: return "🏷\uFE0F";
                    case NotificationType.PreCheck: return "⚡";
                    case NotificationType.KitchenReady: return "🍳";
                    default: return "🔔";
                }
            }
        }

        /// <summary>
        /// TypeBadgeBg and TypeBadgeColor pair a light background with a stronger foreground per
        /// type. Any unlisted type uses the blue defaults, matching the bell icon above.
        /// </summary>
        public string TypeBadgeBg
        {
            get
            {
                switch (Type)
                {
                    case NotificationType.PreCheckUnlockRequest: return "#FEF3C7";
                    case NotificationType.VoidItemRequest: return "#FEE2E2";
                    case NotificationType.DiscountRequest: return "#EDE9FE";
                    case NotificationType.PreCheck: return "#FFFBEB";
                    case NotificationType.KitchenReady: return "#F0FDF4";
                    default: return "#EFF6FF";
                }
            }
        }

        public string TypeBadgeColor
        {
            get
            {
                switch (Type)
                {
                    case NotificationType.PreCheckUnlockRequest: return "#D97706";
                    case NotificationType.VoidItemRequest: return "#DC2626";
                    case NotificationType.DiscountRequest: return "#7C3AED";
                    case NotificationType.PreCheck: return "#F59E0B";
                    case NotificationType.KitchenReady: return "#10B981";
                    default: return "#2563EB";
                }
            }
        }
    }
    /// <summary>
    /// Holds fixed values set in the constructor and reads nothing from settings, unlike
    /// TenantContext below.
    /// </summary>
    public class TenantInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Branch { get; set; }
        public string Subdomain { get; set; }
        public string TerminalId { get; set; }
        /// <summary>
        /// Stored as a fraction, so 0.10m stands for ten percent.
        /// </summary>
        public decimal ServiceChargeRate { get; set; }
        public string Currency { get; set; }
        public bool IsOnline { get; set; }

        public TenantInfo()
        {
            Id = "tenant_obtetro_01";
            Name = "OBTETRO Restoran";
            Branch = "Chilonzor filiali";
            Subdomain = "chilonzor.obtetro.example";
            TerminalId = "Kassa #1 (Monoblok)";
            ServiceChargeRate = 0.10m;
            Currency = "so'm";
            IsOnline = true;
        }

        // Gets a clean UI display title
        public string DisplayTitle => Name;
        /// <summary>
        /// With the constructor defaults, this yields the branch name, a space-bar-space separator,
        /// then the terminal name.
        /// </summary>
        public string DisplaySubtitle => $"{Branch} | {TerminalId}";
    }
    // ============================================================
    // TENANT CONTEXT
    // ============================================================
    public class TenantContext
    {
        /// <summary>
        /// The single shared instance; _syncRoot serialises its creation so LoadFromSettings runs
        /// once per process.
        /// </summary>
        private static TenantContext _current;
        private static readonly object _syncRoot = new object();
        public static TenantContext Current
        {
            get
            {
                // The outer check lets every call after the first skip the lock.
                if (_current == null)
                {
                    lock (_syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (_current == null)
                        {
                            var context = new TenantContext();
                            context.LoadFromSettings();
                            _current = context; // boshqa oqimlar faqat to'liq yuklangan kontekstni ko'radi
                        }
                    }
                }
                return _current;
            }
        }

        public string TenantId { get; set; }
        public string TenantName { get; set; }
        public string BranchId { get; set; }
        public string BranchName { get; set; }
        public string TerminalId { get; set; }
        public string HardwareId { get; set; }
        public string ApiKey { get; set; }
        public string CloudApiUrl { get; set; }
        public int LocalApiPort { get; set; }
        public bool IsActivated { get; set; }

        /// <summary>
        /// These defaults remain only where LoadFromSettings does not overwrite them. The ApiKey
        /// made here takes the first 24 of the 32 hex digits of a GUID in N format, and is replaced
        /// once a stored key is read.
        /// </summary>
        public TenantContext()
        {
            TenantId = "obtetro_default";
            TenantName = "OBTETRO Restoran";
            BranchId = "branch_main";
            BranchName = "Asosiy filial";
            TerminalId = "Kassa #1";
            HardwareId = "";
            ApiKey = "obtetro_live_" + Guid.NewGuid().ToString("N").Substring(0, 24);
            CloudApiUrl = "https://api.obtetro.example";
            LocalApiPort = 8088;
            IsActivated = false;
        }

        /// <summary>
        /// Settings jadvalidan TenantContext yuklash
        /// </summary>
        public void LoadFromSettings()
        {
            // Any exception from the settings store is swallowed. Fields assigned before the
            // failure keep their loaded values, and later ones keep the constructor defaults, so a
            // partial load is possible.
            try
            {
                TenantId = Services.DatabaseService.GetSetting("TenantId", "obtetro_default");
                TenantName = Services.DatabaseService.GetSetting("TenantName", "OBTETRO Restoran");
                BranchId = Services.DatabaseService.GetSetting("BranchId", "branch_main");
                BranchName = Services.DatabaseService.GetSetting("Branch", "Asosiy filial");
                TerminalId = Services.DatabaseService.GetSetting("TerminalId", "Kassa #1");
                // HardwareId comes from its own call rather than a setting key, and SaveToSettings
                // never writes it.
                HardwareId = Services.DatabaseService.GetHardwareId();
                CloudApiUrl = Services.DatabaseService.GetSetting("CloudApiUrl", "https://api.obtetro.example");

                string portStr = Services.DatabaseService.GetSetting("LocalApiPort", "8088");
                // Text that fails to parse, or is zero or negative, falls back to 8088. For
                // example, "abc" or "-5" gives 8088, and "9000" gives 9000.
                LocalApiPort = int.TryParse(portStr, out int p) && p > 0 ? p : 8088;

                string storedKey = Services.DatabaseService.GetSetting("ApiKey", "");
                // A key is generated and saved only when none is stored, so later loads reuse the
                // same key instead of the random one from the constructor.
                if (string.IsNullOrEmpty(storedKey))
                {
                    storedKey = "obtetro_live_" + Guid.NewGuid().ToString("N").Substring(0, 24);
                    Services.DatabaseService.SetSetting("ApiKey", storedKey);
                }
                ApiKey = storedKey;
                // Activation is read through a dedicated call and is not written by
                // SaveToSettings, so saving cannot change it.
                IsActivated = Services.DatabaseService.IsActivated();
            }
            catch { }
        }

        /// <summary>
        /// Writes the same keys LoadFromSettings reads, including BranchName under "Branch", with
        /// null values stored as empty strings. Unlike loading, it has no try block, so store
        /// errors reach the caller.
        /// </summary>
        public void SaveToSettings()
        {
            Services.DatabaseService.SetSetting("TenantId", TenantId ?? "");
            Services.DatabaseService.SetSetting("TenantName", TenantName ?? "");
            Services.DatabaseService.SetSetting("BranchId", BranchId ?? "");
            Services.DatabaseService.SetSetting("Branch", BranchName ?? "");
            Services.DatabaseService.SetSetting("TerminalId", TerminalId ?? "");
            Services.DatabaseService.SetSetting("LocalApiPort", LocalApiPort.ToString());
            Services.DatabaseService.SetSetting("ApiKey", ApiKey ?? "");
            Services.DatabaseService.SetSetting("CloudApiUrl", CloudApiUrl ?? "");
        }

        /// <summary>
        /// Bulut API so'rovlariga qo'shiladigan header
        /// </summary>
        public string GetAuthHeader()
        {
            // String concatenation treats a null ApiKey as empty, so the result is then just
            // "Bearer " with nothing after it.
            return "Bearer " + ApiKey;
        }

        public override string ToString()
        {
            return $"{TenantName} ({BranchName}) | {TerminalId} [{TenantId}]";
        }
    }

    // ============================================================
    // API REQUEST/RESPONSE MODELLARI
    // ============================================================
    public class ApiMenuItemDto
    {
        /// <summary>
        /// A transfer shape only: FormattedPrice is a separate stored string and is not derived
        /// from Price here.
        /// </summary>
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string Unit { get; set; }
        public bool IsAvailable { get; set; }
        public string FormattedPrice { get; set; }
    }

    public class ApiOrderItemDto
    {
        /// <summary>
        /// Total is stored, not computed, so nothing here checks it against Price times Quantity.
        /// </summary>
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public decimal Total { get; set; }
        public string Notes { get; set; }
    }

    public class ApiOrderRequestDto
    {
        public string Source { get; set; }
        public string ExternalOrderId { get; set; } // Tashqi ID
        public string TableNumber { get; set; }
        public string WaiterName { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }
        public string DeliveryAddress { get; set; }
        public string Notes { get; set; }
        public string PaymentMethod { get; set; }
        public List<ApiOrderItemDto> Items { get; set; }

        /// <summary>
        /// Items starts as an empty list so callers can add lines without a null check.
        /// PaymentMethod starts with a placeholder literal until a real method is set.
        /// </summary>
        public ApiOrderRequestDto()
        {
            Items = new List<ApiOrderItemDto>();
            PaymentMethod = "Kutilmoqda";
        }
    }

    public class ApiTableStatusDto
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Zone { get; set; }
        public int Capacity { get; set; }
        public string Status { get; set; }
        public string WaiterName { get; set; }
        public decimal CurrentTotal { get; set; }
        public int GuestCount { get; set; }
    }

    public class ApiShiftSummaryDto
    {
        /// <summary>
        /// StartedAt is kept as a string, and TotalGrand is stored rather than summed from the
        /// cash, card and online totals.
        /// </summary>
        public int ShiftId { get; set; }
        public string CashierName { get; set; }
        public string StartedAt { get; set; }
        public string Status { get; set; }
        public decimal TotalCash { get; set; }
        public decimal TotalCard { get; set; }
        public decimal TotalOnline { get; set; }
        public decimal TotalGrand { get; set; }
        public int TotalReceipts { get; set; }
    }

    public class ApiStopListToggleRequest
    {
        public int ProductId { get; set; }
        public bool IsAvailable { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// Type is compared with one exact literal in FormattedAmount, Color and Icon. Any other value,
    /// including different casing or null, is shown as an outflow with a minus sign, red color and
    /// outgoing icon.
    /// </summary>
    public class CashMovement
    {
        public int Id { get; set; }
        public int ShiftId { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// FormattedAmount uses the N0 format, which rounds away decimals and groups digits per the
        /// current culture. For example, 1500000 of the incoming type shows as +1,500,000 so'm
        /// under an English culture.
        /// </summary>
        public decimal Amount { get; set; }
        public string Reason { get; set; }
        public string Category { get; set; }
        public string EmployeeName { get; set; }
        public DateTime CreatedAt { get; set; }

        // UI Helpers
        public string FormattedAmount => Type == "Kirim" ? $"+{Amount:N0} so'm" : $"-{Amount:N0} so'm";
        /// <summary>
        /// Shows time of day only, so movements from different days can display the same value.
        /// </summary>
        public string FormattedDate => CreatedAt.ToString("HH:mm");
        public string Color => Type == "Kirim" ? "#10B981" : "#EF4444";
        public string Icon => Type == "Kirim" ? "📥" : "📤";
    }

}
