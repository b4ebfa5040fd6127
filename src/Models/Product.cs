using System;

namespace AlteDex.Models
{
    /// <summary>
    /// Menyu taomi (mahsuloti). "kg" birligidagi mahsulot vazn bo'yicha sotiladi.
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }       // kg mahsulot uchun 1 kg narxi
        public string Unit { get; set; }         // pors, dona, kosa, kg ...
        public bool IsAvailable { get; set; }

        public bool IsWeightItem => string.Equals(Unit, "kg", StringComparison.OrdinalIgnoreCase);
    }
}
