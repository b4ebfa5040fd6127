namespace AlteDex.Models
{
    /// <summary>
    /// Taom qo'shimchasi (modifikator). CategoryId = 0 — barcha taomlar uchun.
    /// </summary>
    public class ProductModifier
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int CategoryId { get; set; }
        public bool IsAvailable { get; set; }
        public string CategoryName { get; set; }
    }
}
