/*
 * Sends receipt text to a thermal printer as one raw ESC/POS byte job. PrintReceiptText builds the
 * job once, then routes it by ConnectionType. NETWORK writes the bytes over TCP with a connect
 * timeout. DRIVER submits them to the Windows print spooler through winspool.drv as a RAW
 * document. Every failure, including a caught exception, ends in false, so callers learn only
 * whether the job was handed off.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using AlteDex.Models;

namespace AlteDex.Services
{
    /// <summary>
    /// Termal printerga ESC/POS chek yuborish xizmati.
    /// NETWORK — TCP orqali IpAddress:Port ga; DRIVER — Windows printer navbatiga (spooler) RAW ish sifatida.
    /// </summary>
    public static class PrintService
    {
        /// <summary>
        /// The same value, in milliseconds, limits both the connect wait and the send.
        /// </summary>
        private const int ConnectTimeoutMs = 3000;

        /// <summary>
        /// Matnni printerga yuboradi. Printer ishni qabul qilsa true, aks holda (o'chirilgan, ulanmadi, xato) false.
        /// </summary>
        public static bool PrintReceiptText(PrinterDevice printer, string text, bool cutPaper, bool openDrawer, bool beep)
        {
            // A missing or disabled printer returns false before any bytes are built.
            if (printer == null || !printer.IsEnabled) return false;
            try
            {
                byte[] job = BuildEscPosJob(text, cutPaper, openDrawer, beep);
                if (printer.ConnectionType == "NETWORK")
                    return SendToNetwork(printer.IpAddress, printer.Port, job);
                // DRIVER is attempted only on Windows. Any ConnectionType other than NETWORK or
                // DRIVER falls through to false.
                if (printer.ConnectionType == "DRIVER")
                    return OperatingSystem.IsWindows() && SendToSpooler(printer.DriverPrinterName, job);
            }
            catch { }
            return false;
        }

        private static byte[] BuildEscPosJob(string text, bool cutPaper, bool openDrawer, bool beep)
        {
            // The reset comes first and the optional commands follow the text and paper feed, with
            // the cut last. Text is UTF-8, null becomes empty, and CRLF is reduced to a single
            // line feed.
            var job = new List<byte> { 0x1B, 0x40 };                                // ESC @ — printerni tayyorlash
            job.AddRange(Encoding.UTF8.GetBytes((text ?? "").Replace("\r\n", "\n")));
            job.AddRange(new byte[] { 0x0A, 0x0A, 0x0A, 0x0A });                    // qog'ozni surish
            if (beep) job.AddRange(new byte[] { 0x1B, 0x42, 0x03, 0x02 });          // ESC B — ovozli signal
            if (openDrawer) job.AddRange(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }); // ESC p — pul qutisini ochish
            if (cutPaper) job.AddRange(new byte[] { 0x1D, 0x56, 0x42, 0x00 });      // GS V — qog'ozni kesish
            return job.ToArray();
        }

        private static bool SendToNetwork(string ip, int port, byte[] job)
        {
            using (var client = new TcpClient())
            {
                // Gives up if the connection is not made within the timeout. True means the bytes
                // were written to the socket, not that the printer printed them.
                if (!client.ConnectAsync(ip, port).Wait(ConnectTimeoutMs)) return false;
                client.SendTimeout = ConnectTimeoutMs;
                client.GetStream().Write(job, 0, job.Length);
                return true;
            }
        }

        // ---- Windows printer navbati (winspool.drv) ----

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo
        {
            /// <summary>
            /// Sequential layout marshals these fields in declaration order into the level-1
            /// document info structure that StartDocPrinter reads, so their order must not change.
            /// </summary>
            public string DocName;
            public string OutputFile;
            public string DataType;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDefaultPrinter(StringBuilder buffer, ref int size);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr handle, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr handle);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr handle, int level, [In] DocInfo docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr handle);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr handle);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr handle);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr handle, byte[] data, int count, out int written);

        private static bool SendToSpooler(string printerName, byte[] job)
        {
            // An empty name falls back to the Windows default printer, read into a 256-character
            // buffer. If that lookup fails, the method returns false.
            if (string.IsNullOrEmpty(printerName))
            {
                var buffer = new StringBuilder(256);
                int size = buffer.Capacity;
                if (!GetDefaultPrinter(buffer, ref size)) return false;
                printerName = buffer.ToString();
            }

            // If opening fails there is no handle, so the method returns before the try block that
            // closes it.
            if (!OpenPrinter(printerName, out IntPtr handle, IntPtr.Zero)) return false;
            try
            {
                // A RAW data type passes the bytes to the printer unchanged. A zero result means
                // the document could not be started.
                if (StartDocPrinter(handle, 1, new DocInfo { DocName = "OBTETRO chek", DataType = "RAW" }) == 0) return false;
                bool ok = false;
                if (StartPagePrinter(handle))
                {
                    // Success requires every byte to be written. The page and document are ended
                    // whatever the write result.
                    ok = WritePrinter(handle, job, job.Length, out int written) && written == job.Length;
                    EndPagePrinter(handle);
                }
                EndDocPrinter(handle);
                return ok;
            }
            finally
            {
                // Runs on every path once the printer is open, including the early return after a
                // failed StartDocPrinter.
                ClosePrinter(handle);
            }
        }
    }
}
