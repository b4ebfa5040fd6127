/*
 * Holds one thermal printer's settings: the station it serves, how it connects (network address
 * and port, or a named driver printer), paper width, and the cut, drawer and buzzer flags.
 */
namespace AlteDex.Models
{
    /// <summary>
    /// Termal printer (Printers jadvali qatori).
    /// </summary>
    public class PrinterDevice
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string StationType { get; set; }       // CASHIER, KITCHEN, BAR, GRILL
        public string ConnectionType { get; set; }    // NETWORK yoki DRIVER
        public string DriverPrinterName { get; set; } // bo'sh = Windows standart printeri
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public int PaperWidth { get; set; }
        public bool AutoCut { get; set; }
        public bool OpenDrawer { get; set; }
        public bool BuzzerBeep { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDefaultCashier { get; set; }

        /// <summary>
        /// Unknown station codes pass through unchanged as their own label.
        /// </summary>
        public string StationDisplayName => StationType switch
        {
            "CASHIER" => "Kassa",
            "KITCHEN" => "Oshxona",
            "BAR"     => "Bar",
            "GRILL"   => "Mangal / Tandir",
            _         => StationType
        };
    }
}
