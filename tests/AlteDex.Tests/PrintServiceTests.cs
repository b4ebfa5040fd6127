/*
 * Tests PrintService.PrintReceiptText against a loopback TCP listener that stands in for a network
 * printer, capturing the bytes of each job. PrintToListener opens a listener on a free port,
 * accepts one connection on a background task, and returns everything sent until the sender
 * closes. The tests then search those bytes for the text and for the sequences named Beep, Drawer
 * and Cut. The last test checks that a missing, disabled, unreachable or driver printer makes the
 * call return false.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    /// <summary>Termal printer o'rnida 127.0.0.1 dagi TCP tinglovchi ishlaydi.</summary>
    public class PrintServiceTests
    {
        /// <summary>
        /// Fixed sequences to search for in the output; the tests check whether each one appears
        /// and whether it comes after the text.
        /// </summary>
        private static readonly byte[] Beep = { 0x1B, 0x42, 0x03, 0x02 };
        private static readonly byte[] Drawer = { 0x1B, 0x70, 0x00, 0x19, 0xFA };
        private static readonly byte[] Cut = { 0x1D, 0x56, 0x42, 0x00 };

        private static PrinterDevice NetworkPrinter(int port) =>
            new PrinterDevice { Name = "Test", ConnectionType = "NETWORK", IpAddress = "127.0.0.1", Port = port, IsEnabled = true };

        private static byte[] PrintToListener(string text, bool cut, bool drawer, bool beep)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The accept runs on another task because the print call connects from this
                // thread; CopyTo reads until the connection closes, so the whole job is captured.
                var received = Task.Run(() =>
                {
                    using var client = listener.AcceptTcpClient();
                    var ms = new MemoryStream();
                    client.GetStream().CopyTo(ms);
                    return ms.ToArray();
                });
                Assert.True(PrintService.PrintReceiptText(NetworkPrinter(port), text, cut, drawer, beep));
                // Waits up to five seconds for the job to arrive and the connection to close.
                Assert.True(received.Wait(5000));
                return received.Result;
            }
            finally
            {
                // Stopping the listener in finally releases the port even when an assertion fails.
                listener.Stop();
            }
        }

        /// <summary>
        /// Returns the first index at which part occurs in data, or -1 if it never does.
        /// </summary>
        private static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part)) return i;
            return -1;
        }

        [Fact]
        public void NetworkPrinter_ReceivesInitialisedJobWithText()
        {
            byte[] data = PrintToListener("STOL: Stol 1\nOsh x2", false, false, false);

            // The job starts with a fixed two-byte prefix, and the text comes after it, which is
            // why its index is above zero.
            Assert.Equal(new byte[] { 0x1B, 0x40 }, data.Take(2));
            Assert.True(IndexOf(data, Encoding.UTF8.GetBytes("STOL: Stol 1\nOsh x2")) > 0);
        }

        [Fact]
        public void NetworkPrinter_SendsCutDrawerAndBeepOnlyWhenAsked_AfterTheText()
        {
            byte[] plain = PrintToListener("Chek", false, false, false);
            Assert.Equal(-1, IndexOf(plain, Beep));
            Assert.Equal(-1, IndexOf(plain, Drawer));
            Assert.Equal(-1, IndexOf(plain, Cut));

            byte[] cutOnly = PrintToListener("Chek", true, false, false);
            int textAt = IndexOf(cutOnly, Encoding.UTF8.GetBytes("Chek"));
            // Cut, drawer and beep appear only when requested, and each one comes after the text.
            Assert.True(IndexOf(cutOnly, Cut) > textAt);
            Assert.Equal(-1, IndexOf(cutOnly, Beep));
            Assert.Equal(-1, IndexOf(cutOnly, Drawer));

            byte[] drawerAndBeep = PrintToListener("Chek", false, true, true);
            Assert.True(IndexOf(drawerAndBeep, Drawer) > textAt);
            Assert.True(IndexOf(drawerAndBeep, Beep) > textAt);
            Assert.Equal(-1, IndexOf(drawerAndBeep, Cut));
        }

        [Fact]
        public void PrintReceiptText_RefusesMissingDisabledOrUnreachablePrinter()
        {
            // Starting and then stopping a listener leaves a port with nothing listening on it, so
            // the printer there is unreachable.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var disabled = NetworkPrinter(closedPort);
            disabled.IsEnabled = false;

            Assert.False(PrintService.PrintReceiptText(null, "x", true, false, false));
            Assert.False(PrintService.PrintReceiptText(disabled, "x", true, false, false));
            Assert.False(PrintService.PrintReceiptText(NetworkPrinter(closedPort), "x", true, false, false));
            // DRIVER printer faqat Windows printer navbati orqali ishlaydi
            Assert.False(PrintService.PrintReceiptText(new PrinterDevice { ConnectionType = "DRIVER", IsEnabled = true }, "x", true, false, false));
        }
    }
}
