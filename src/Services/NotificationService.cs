/*
 * Keeps one in-memory, newest-first list of notifications shared by all callers and guarded by a
 * single lock. The list is created lazily with one already-read system entry the first time
 * GetNotifications or a writer runs. RequestTableUnlock adds Pending items, which
 * ApproveTableUnlock or RejectTableUnlock can move to Approved or Rejected once. Events are raised
 * after the lock is released. Subscriber exceptions are swallowed, so a throwing handler cannot
 * fail the caller, though it stops later handlers of that event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using AlteDex.Models;

namespace AlteDex.Services
{
    /// <summary>
    /// Ofitsiant, Shef va Administrator bildirishnomalarini
    /// boshqaruvchi markazlashgan, thread-safe xizmat modeli.
    /// </summary>
    public static class NotificationService
    {
        /// <summary>
        /// Null until first use; index 0 is always the newest item because every writer inserts at
        /// the front.
        /// </summary>
        private static ObservableCollection<NotificationItem> _notifications;
        private static readonly object _syncLock = new object();

        /// <summary>
        /// Raised only when a new unlock request is added.
        /// </summary>
        public static event Action<NotificationItem> OnApprovalRequestReceived;
        /// <summary>
        /// Raised only after an approve or reject call succeeds.
        /// </summary>
        public static event Action<NotificationItem> OnNotificationStateChanged;
        public static event Action OnNotificationsUpdated;

        /// <summary>
        /// Barcha bildirishnomalar nusxasini qaytaradi (asl ro'yxat Singleton global holatda, qulf ostida saqlanadi)
        /// </summary>
        public static ObservableCollection<NotificationItem> GetNotifications()
        {
            lock (_syncLock)
            {
                if (_notifications == null)
                {
                    _notifications = new ObservableCollection<NotificationItem>
                    {
                        new NotificationItem
                        {
                            Id = "SYS-1",
                            Title = "Tizim tayyor",
                            Message = "OBTETRO Native kassa va zallar boshqaruvi muvaffaqiyatli ishga tushdi.",
                            Type = NotificationType.SystemAlert,
                            Status = NotificationStatus.Info,
                            TableNumber = "",
                            WaiterName = "Tizim",
                            Time = DateTime.Now.ToString("HH:mm"),
                            IsRead = true
                        }
                    };
                }
                // Returns a new collection, so callers cannot add or remove stored items. The
                // NotificationItem objects are the same instances, however, so editing one changes
                // the stored item.
                return new ObservableCollection<NotificationItem>(_notifications);
            }
        }

        public static int GetUnreadCount()
        {
            lock (_syncLock)
            {
                if (_notifications == null) return 0;
                // Returns 0 without creating the list when nothing has been stored yet.
                return _notifications.Count(n => !n.IsRead);
            }
        }

        public static int GetPendingRequestsCount()
        {
            lock (_syncLock)
            {
                if (_notifications == null) return 0;
                // Only RequestTableUnlock creates Pending items, so this counts unresolved unlock
                // requests.
                return _notifications.Count(n => n.Status == NotificationStatus.Pending);
            }
        }

        public static NotificationItem GetNotificationById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            lock (_syncLock)
            {
                if (_notifications == null) return null;
                return _notifications.FirstOrDefault(n => n.Id == id);
            }
        }

        /// <summary>
        /// Pre-chek qulfi ochilmagan (qo'shimcha buyurtma olish mumkin emas) stoldan 
        /// limitlangan ofitsiant / shef tomonidan ruxsat so'rovnomasi yuboradi.
        /// </summary>
        public static NotificationItem RequestTableUnlock(string tableNumber, string waiterName, string reason)
        {
            if (string.IsNullOrEmpty(tableNumber)) tableNumber = "Stol";
            if (string.IsNullOrEmpty(waiterName)) waiterName = "Ofitsiant";
            if (string.IsNullOrEmpty(reason)) reason = "Mijoz qo'shimcha buyurtma bermoqchi";

            // At 14:05:09 the Id becomes "REQ-140509-" plus the first 8 hex characters of a GUID,
            // so two requests in the same second still get different ids.
            var item = new NotificationItem
            {
                Id = $"REQ-{DateTime.Now.ToString("HHmmss")}-{Guid.NewGuid().ToString("N").Substring(0, 8)}",
                Title = $"{tableNumber} — Pre-chek Ochish So'rovi",
                Message = $"Ofitsiant {waiterName} pre-chek chiqarilgan stolga qo'shimcha buyurtma olish uchun ruxsat so'radi.\nIzoh: \"{reason}\"",
                Type = NotificationType.PreCheckUnlockRequest,
                Status = NotificationStatus.Pending,
                TableNumber = tableNumber,
                WaiterName = waiterName,
                Reason = reason,
                Time = DateTime.Now.ToString("HH:mm"),
                IsRead = false
            };

            lock (_syncLock)
            {
                // Monitor locks are reentrant, so calling GetNotifications while holding _syncLock
                // initialises the list without deadlock; its returned copy is discarded.
                if (_notifications == null) GetNotifications();
                _notifications.Insert(0, item);
            }

            // Handlers run outside the lock, so a slow handler does not block other threads from
            // reading or changing the list.
            try { OnApprovalRequestReceived?.Invoke(item); } catch { }
            try { OnNotificationsUpdated?.Invoke(); } catch { }
            return item;
        }

        /// <summary>
        /// Returns false and leaves approvedItem null for a blank or unknown id, or for an item
        /// that is not Pending. This means a request resolves only once, and Info items can never
        /// be approved.
        /// </summary>
        public static bool ApproveTableUnlock(string notifId, string approverName, out NotificationItem approvedItem)
        {
            approvedItem = null;
            if (string.IsNullOrEmpty(notifId)) return false;
            if (string.IsNullOrEmpty(approverName)) approverName = "Kassir";

            lock (_syncLock)
            {
                if (_notifications == null) return false;
                var item = _notifications.FirstOrDefault(n => n.Id == notifId);
                if (item == null || item.Status != NotificationStatus.Pending) return false;

                item.Status = NotificationStatus.Approved;
                item.ResolvedBy = approverName;
                item.ResolvedAt = DateTime.Now;
                item.IsRead = true;
                // Overwrites the original message, so the request text is lost; the item's
                // WaiterName and Reason fields still keep it.
                item.Message = $"Pre-chek qulfi ochildi. Tasdiqladi: {approverName} ({DateTime.Now.ToString("HH:mm")})";

                approvedItem = item;
            }

            try { OnNotificationStateChanged?.Invoke(approvedItem); } catch { }
            try { OnNotificationsUpdated?.Invoke(); } catch { }
            return true;
        }

        /// <summary>
        /// Mirrors ApproveTableUnlock: the same Pending-only check and single resolution, with
        /// defaults filled in for a blank rejector and reason.
        /// </summary>
        public static bool RejectTableUnlock(string notifId, string rejectorName, string rejectReason, out NotificationItem rejectedItem)
        {
            rejectedItem = null;
            if (string.IsNullOrEmpty(notifId)) return false;
            if (string.IsNullOrEmpty(rejectorName)) rejectorName = "Kassir";
            if (string.IsNullOrEmpty(rejectReason)) rejectReason = "Kassir tomonidan rad etildi";

            lock (_syncLock)
            {
                if (_notifications == null) return false;
                var item = _notifications.FirstOrDefault(n => n.Id == notifId);
                if (item == null || item.Status != NotificationStatus.Pending) return false;

                item.Status = NotificationStatus.Rejected;
                item.ResolvedBy = rejectorName;
                item.ResolvedAt = DateTime.Now;
                item.IsRead = true;
                item.Message = $"So'rov rad etildi ({rejectReason}). Rad etdi: {rejectorName}";

                rejectedItem = item;
            }

            try { OnNotificationStateChanged?.Invoke(rejectedItem); } catch { }
            try { OnNotificationsUpdated?.Invoke(); } catch { }
            return true;
        }

        public static void AddNotification(string title, string message, NotificationType type)
        {
            // Empty strings stand for no table and no waiter.
            AddNotification(title, message, type, "", "");
        }

        public static void AddNotification(string title, string message, NotificationType type, string tableNumber, string waiterName)
        {
            NotificationItem item;
            lock (_syncLock)
            {
                if (_notifications == null) GetNotifications();
                // Items get Info status, so approve and reject calls always return false for them.
                item = new NotificationItem
                {
                    Id = "notif_" + DateTime.Now.Ticks,
                    Title = title,
                    Message = message,
                    Type = type,
                    Status = NotificationStatus.Info,
                    TableNumber = tableNumber,
                    WaiterName = waiterName,
                    Time = DateTime.Now.ToString("HH:mm"),
                    IsRead = false
                };
                _notifications.Insert(0, item);
            }
            try { OnNotificationsUpdated?.Invoke(); } catch { }
        }

        /// <summary>
        /// If the list was never created, this returns before raising OnNotificationsUpdated.
        /// </summary>
        public static void MarkAllAsRead()
        {
            lock (_syncLock)
            {
                if (_notifications == null) return;
                foreach (var n in _notifications)
                {
                    n.IsRead = true;
                }
            }
            try { OnNotificationsUpdated?.Invoke(); } catch { }
        }

        /// <summary>
        /// Also removes the initial system entry. The list stays non-null afterwards, so that entry
        /// is never recreated, and the update event fires even when nothing was stored.
        /// </summary>
        public static void ClearAll()
        {
            lock (_syncLock)
            {
                if (_notifications != null)
                {
                    _notifications.Clear();
                }
            }
            try { OnNotificationsUpdated?.Invoke(); } catch { }
        }
    }
}
