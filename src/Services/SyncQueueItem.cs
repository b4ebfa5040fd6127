using System;

namespace AlteDex.Services
{
    /// <summary>
    /// Offline-first Cloud Sync navbati elementi.
    /// </summary>
    public class SyncQueueItem
    {
        public int Id { get; set; }
        public string TenantId { get; set; }
        public string BranchId { get; set; }
        public string EventType { get; set; }
        public string PayloadJson { get; set; }  // To'liq JSON ma'lumot
        /// <summary>
        /// Status is a plain string, so no set of allowed values is enforced here.
        /// </summary>
        public string Status { get; set; }
        public int RetryCount { get; set; }      // Urinishlar soni
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable, so an item that has not been synced carries no time at all.
        /// </summary>
        public DateTime? SyncedAt { get; set; }  // Muvaffaqiyatli sinxronlangan vaqt
    }
}
