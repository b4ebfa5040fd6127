/*
 * Covers static service rules: VAT extraction, ESC/POS QR bytes and the fiscal footer,
 * notifications and their update event, PIN hashing with legacy plain PINs, JSON escaping, and the
 * UDP discovery beacon's message format and port handling. Notification and beacon state is static
 * and shared between tests. The tests therefore count relative to a starting value, unsubscribe
 * their handler and stop the beacon when done.
 */
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class ServiceRulesTests
    {
        [Fact]
        public void Fiscal_VatIncludedQrCodeAndFooter()
        {
            // VAT is taken out of a gross amount that already includes it: 112,000 × 12 / 112 =
            // 12,000. Zero and negative amounts give 0.
            Assert.Equal(12000m, FiscalService.CalculateVatIncluded(112000));
            Assert.Equal(0m, FiscalService.CalculateVatIncluded(0));
            Assert.Equal(0m, FiscalService.CalculateVatIncluded(-5000));

            // A 300-byte payload makes the length exceed 255, so both length bytes are needed.
            string data = new string('Q', 300);
            byte[] qr = FiscalService.GenerateEscPosQrCode(data);
            int store = 28; // markaz (3) + model (9) + o'lcham (8) + xatolik darajasi (8)
            // The two bytes after the command prefix hold the data length + 3, low byte first: 303
            // = 1 × 256 + 47, giving 47 and then 1.
            Assert.Equal(new byte[] { 0x1D, 0x28, 0x6B, 303 % 256, 1, 0x31, 0x50, 0x30 }, qr.Skip(store).Take(8));
            Assert.Equal(Encoding.UTF8.GetBytes(data), qr.Skip(store + 8).Take(300));
            // The total is 28 setup bytes, the 8-byte store header, the 300 data bytes and 8 + 3
            // trailing bytes, which makes 347. Empty input gives no bytes at all.
            Assert.Equal(store + 8 + 300 + 8 + 3, qr.Length);
            Assert.Empty(FiscalService.GenerateEscPosQrCode(""));

            string footer = FiscalService.FormatFiscalReceiptFooter(112000, 12000, "05610001001000000", "FISK-1");
            Assert.Matches(@"MXIK \(IKPU\):\s+05610001001000000", footer);
            Assert.Matches(@"QQS \(12%\):\s+12,000 so'm", footer);
            Assert.Matches(@"Fiskal belgi:\s+FISK-1", footer);
        }

        [Fact]
        public void Notifications_UnlockRequestIsPendingAndResolvedOnce()
        {
            // The counter expects 4 raises: the two requests, one approve and one reject. The
            // refused approve and reject calls raise nothing.
            int updates = 0;
            void Count() => updates++;
            NotificationService.OnNotificationsUpdated += Count;
            try
            {
                int pending = NotificationService.GetPendingRequestsCount();
                var first = NotificationService.RequestTableUnlock("Stol 4", "Otabek", "Qo'shimcha choy");
                Assert.Equal(NotificationStatus.Pending, first.Status);
                Assert.True(first.RequiresAction);
                Assert.Equal(pending + 1, NotificationService.GetPendingRequestsCount());
                // GetNotificationById returns the same instance, so the request object reflects
                // any later status change.
                Assert.Same(first, NotificationService.GetNotificationById(first.Id));

                Assert.True(NotificationService.ApproveTableUnlock(first.Id, "Jasur", out var approved));
                Assert.Equal((NotificationStatus.Approved, "Jasur"), (approved.Status, approved.ResolvedBy));
                // A request can be resolved only once. After approval, both approve and reject
                // return false.
                Assert.False(NotificationService.ApproveTableUnlock(first.Id, "Jasur", out _));
                Assert.False(NotificationService.RejectTableUnlock(first.Id, "Jasur", "", out _));

                var second = NotificationService.RequestTableUnlock("Stol 5", "Dilshod", "");
                // An empty reason is replaced with a default reason text.
                Assert.Equal("Mijoz qo'shimcha buyurtma bermoqchi", second.Reason);
                Assert.True(NotificationService.RejectTableUnlock(second.Id, "Jasur", "", out var rejected));
                Assert.Equal(NotificationStatus.Rejected, rejected.Status);
                Assert.False(NotificationService.ApproveTableUnlock(second.Id, "Jasur", out _));
                Assert.Equal(pending, NotificationService.GetPendingRequestsCount());
                Assert.Equal(4, updates);
            }
            finally
            {
                // The event is static, so removing the handler in finally keeps later tests from
                // adding to this counter.
                NotificationService.OnNotificationsUpdated -= Count;
            }
        }

        [Fact]
        public void Notifications_AddMarkAllReadAndClear()
        {
            // Marking everything read first makes the unread count start at zero, whatever earlier
            // tests added. The new item is expected at index 0.
            NotificationService.MarkAllAsRead();
            NotificationService.AddNotification("Stol 4 — Pre-chek", "100,000 so'm", NotificationType.PreCheck, "Stol 4", "Otabek");
            Assert.Equal(1, NotificationService.GetUnreadCount());
            Assert.Equal("Stol 4", NotificationService.GetNotifications()[0].TableNumber);

            NotificationService.MarkAllAsRead();
            Assert.Equal(0, NotificationService.GetUnreadCount());

            // Qaytgan ro'yxatni aylanib chiqayotganda yangi bildirishnoma qo'shilsa ham xato bo'lmaydi
            foreach (var n in NotificationService.GetNotifications())
                NotificationService.AddNotification("Yangi", n.Title, NotificationType.SystemAlert);

            // ClearAll removes every entry, including those added during the loop.
            NotificationService.ClearAll();
            Assert.Empty(NotificationService.GetNotifications());
        }

        [Fact]
        public void Security_SaltedHashLegacyPinsAndJsonEscaping()
        {
            string salt = SecurityService.GenerateSalt();
            // The hash is 64 characters long and depends on the salt. Verification accepts it in
            // upper case and rejects a wrong or empty PIN.
            string hash = SecurityService.HashPin("1234", salt);
            Assert.Equal(64, hash.Length);
            Assert.NotEqual(hash, SecurityService.HashPin("1234", SecurityService.GenerateSalt()));
            Assert.True(SecurityService.VerifyPin("1234", hash.ToUpper(), salt));
            Assert.False(SecurityService.VerifyPin("1235", hash, salt));
            Assert.False(SecurityService.VerifyPin("", hash, salt));

            // A stored value counts as a legacy plain PIN only if it is all digits and short
            // enough: 9 digits, a letter or a hash do not. With an empty salt, a legacy PIN is
            // compared as plain text.
            Assert.True(SecurityService.IsLegacyPlaintextPin("1234"));
            Assert.False(SecurityService.IsLegacyPlaintextPin(hash));
            Assert.False(SecurityService.IsLegacyPlaintextPin("12a4"));
            Assert.False(SecurityService.IsLegacyPlaintextPin("123456789"));
            Assert.True(SecurityService.VerifyPin("1234", "1234", ""));
            Assert.False(SecurityService.VerifyPin("4321", "1234", ""));

            Assert.Equal("Stol \\\"VIP\\\" \\\\ 1\\n2\\t\\u0001", SecurityService.EscapeJson("Stol \"VIP\" \\ 1\n2\t\u0001"));
            Assert.Equal("", SecurityService.EscapeJson(null));
        }

        [Fact]
        public void ServerBeacon_FormatParseRoundTripAndRefusals()
        {
            // Format and parse round-trip all four fields. Parsing refuses a different prefix, too
            // few fields or null.
            string message = DeviceDiscoveryService.FormatServerBeaconMessage("127.0.0.1", 8088, "Kassa #1", "Asosiy filial");
            Assert.True(DeviceDiscoveryService.ParseServerBeaconMessage(message, out string ip, out int port, out string terminal, out string branch));
            Assert.Equal(("127.0.0.1", 8088, "Kassa #1", "Asosiy filial"), (ip, port, terminal, branch));

            Assert.False(DeviceDiscoveryService.ParseServerBeaconMessage("OTHER_SERVER|127.0.0.1|8088|Kassa|Filial", out _, out _, out _, out _));
            Assert.False(DeviceDiscoveryService.ParseServerBeaconMessage("ALTEDEX_SERVER|127.0.0.1|8088", out _, out _, out _, out _));
            Assert.False(DeviceDiscoveryService.ParseServerBeaconMessage(null, out _, out _, out _, out _));
        }

        [Fact]
        public void ServerBeacon_StartsAgainAfterItsPortWasBusyAndStopFreesIt()
        {
            int port = DeviceDiscoveryService.DiscoveryUdpPort;
            // Holding the port first makes the beacon's bind fail, so its thread ends. The loop
            // then restarts the beacon until a new bind on the port throws, which proves the
            // beacon holds the port again. Up to 30 tries at 100 ms leave time for the thread to
            // start.
            using (new UdpClient(port))
            {
                DeviceDiscoveryService.StartServerBeacon(); // port band: beacon oqimi tugaydi
                Thread.Sleep(300);
            }

            bool held = false;
            for (int i = 0; i < 30 && !held; i++)
            {
                DeviceDiscoveryService.StartServerBeacon();
                Thread.Sleep(100);
                try { new UdpClient(port).Dispose(); } catch (SocketException) { held = true; }
            }
            DeviceDiscoveryService.StopServerBeacon();

            Assert.True(held);
            // This bind succeeds only if StopServerBeacon released the port. Otherwise it throws
            // and the test fails.
            new UdpClient(port).Dispose();
        }
    }
}
