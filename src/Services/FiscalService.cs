/*
 * Builds fiscal receipt pieces: the VAT share already contained in a gross amount, the ESC/POS
 * byte sequence that prints a QR code, and the text footer with the classification code, VAT and
 * fiscal sign. The footer's rows and centered lines are laid out by ReceiptFormatter at the given
 * line width, while the QR bytes are raw printer commands returned separately from the text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AlteDex.Services
{
    public static class FiscalService
    {
        public const string DefaultIkpuCode = "05610001001000000";
        public const string DefaultPackageCode = "796";
        public const decimal DefaultVatRate = 12.0m;

        /// <summary>
        /// QQS (12%) umumiy miqdorini hisoblaydi
        /// </summary>
        public static decimal CalculateVatIncluded(decimal amountWithVat, decimal vatRate = DefaultVatRate)
        {
            // Zero or negative amounts or rates give 0. VAT is gross minus gross/(1+rate/100):
            // 112,000 at 12% gives net 100,000 and VAT 12,000, and 50,000 gives net 44,642.857…
            // and VAT 5,357.14 after rounding to 2 places.
            if (amountWithVat <= 0 || vatRate <= 0) return 0m;
            // QQSsiz miqdor (Net) = Amount / (1 + Rate%)
            decimal net = amountWithVat / (1 + (vatRate / 100m));
            return Math.Round(amountWithVat - net, 2);
        }

        /// <summary>
        /// 1% Keshbek chekining pastki qismiga bosilgan ESC/POS QR-kod baytlarini generatsiya qiladi
        /// </summary>
        public static byte[] GenerateEscPosQrCode(string qrData, byte moduleSize = 5)
        {
            // Null or empty data returns an empty array, so nothing is printed rather than an
            // empty QR symbol.
            if (string.IsNullOrEmpty(qrData)) return new byte[0];

            byte[] dataBytes = Encoding.UTF8.GetBytes(qrData);
            // The store command's length field counts the UTF-8 byte length plus 3, written low
            // byte then high byte: 300 data bytes give 303, so pL = 47 and pH = 1.
            int storeLength = dataBytes.Length + 3;
            byte pL = (byte)(storeLength % 256);
            byte pH = (byte)(storeLength / 256);

            List<byte> buffer = new List<byte>();
            buffer.Add(0x1B); buffer.Add(0x61); buffer.Add(0x01); // Center alignment

            // 1. Model = Model 2
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });

            // 2. Module size
            byte safeSize = (moduleSize >= 1 && moduleSize <= 10) ? moduleSize : (byte)5;
            // A moduleSize outside 1 to 10 falls back to 5, so 0 and 12 both print at size 5.
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, safeSize });

            // 3. Error correction
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x31 });

            // 4. Store data
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, pL, pH, 0x31, 0x50, 0x30 });
            buffer.AddRange(dataBytes);

            // 5. Print stored QR code
            buffer.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 });

            // Alignment is reset to left so text printed after the QR code is not centered.
            buffer.Add(0x1B); buffer.Add(0x61); buffer.Add(0x00); // Left alignment

            return buffer.ToArray();
        }

        /// <summary>
        /// Fiskal chek pastki qismini tayyorlaydi
        /// </summary>
        public static string FormatFiscalReceiptFooter(decimal grandTotal, decimal vatAmount, string ikpuCode = DefaultIkpuCode, string fiscalSign = "FISK-00918234", int lineWidth = ReceiptFormatter.DefaultLineWidth)
        {
            StringBuilder sb = new StringBuilder();
            // The separators span the full lineWidth, the same width passed to every row and
            // centered line below.
            string separator = new string('-', lineWidth);

            sb.AppendLine(separator);
            sb.AppendLine(ReceiptFormatter.FormatRow("MXIK (IKPU):", ikpuCode, lineWidth));
            // N0 shows the VAT with no decimal places, so 5,357.14 prints as 5,357.
            sb.AppendLine(ReceiptFormatter.FormatRow("QQS (12%):", $"{vatAmount:N0} so'm", lineWidth));
            sb.AppendLine(ReceiptFormatter.FormatRow("Fiskal belgi:", fiscalSign, lineWidth));
            sb.AppendLine(separator);

            sb.AppendLine(ReceiptFormatter.CenterText("Soliq mobil ilovasida skaner qiling", lineWidth));
            sb.AppendLine(ReceiptFormatter.CenterText("va 1% keshbek oling!", lineWidth));

            return sb.ToString();
        }
    }
}
