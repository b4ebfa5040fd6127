namespace AlteDex.Models
{
    /// <summary>
    /// Menyu toifasi va uning oshxona printeri.
    /// </summary>
    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int PrinterId { get; set; }       // 0 = standart (oshxona / kassa)

        // Admin ro'yxati uchun
        public int ProductCount { get; set; }
        public string PrinterName { get; set; }
    }
}
