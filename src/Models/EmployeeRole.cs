/*
 * Enumerations for notification kinds and their states, table occupancy states and employee roles,
 * shared as named constants in the models namespace.
 */
namespace AlteDex.Models
{
    public enum NotificationType
    {
        PreCheck,
        KitchenReady,
        SystemAlert,
        PreCheckUnlockRequest,
        VoidItemRequest,
        DiscountRequest
    }

    public enum NotificationStatus
    {
        Info,
        Pending,
        Approved,
        Rejected
    }

    public enum TableStatus
    {
        Free,
        Occupied,
        PreCheck,
        Reserved
    }

    public enum EmployeeRole
    {
        Waiter,
        Cashier,
        Admin
    }
}
