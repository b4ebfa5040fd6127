namespace AlteDex.Models
{
    /// <summary>
    /// Tarmoqda topilgan termal printer.
    /// </summary>
    public class DiscoveredPrinter
    {
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public string Name { get; set; }
        public int ResponseTimeMs { get; set; }
    }
}
