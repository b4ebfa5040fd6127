/*
 * Tests menu administration: categories, products and modifiers are saved, read back, toggled and
 * deleted through DatabaseService. Each test picks out its own rows from the seeded menu by names
 * that start with "Test", and it removes what it created. A category cannot be deleted while a
 * product still uses it, so the product is deleted first.
 */
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class MenuTests
    {
        [Fact]
        public void Category_SaveExistsAndDeleteRefusedWhileItHasProducts()
        {
            DatabaseService.SaveCategory(new Category { Name = "Test Desertlar", Color = "#8B5CF6" });
            var cat = DatabaseService.GetAllCategories().Single(c => c.Name == "Test Desertlar");

            // The name check ignores case and surrounding spaces, and it skips the category's own
            // id, so a category can keep its name.
            Assert.True(DatabaseService.CategoryExists("  test DESERTLAR ", 0));
            Assert.False(DatabaseService.CategoryExists("Test Desertlar", cat.Id));

            DatabaseService.SaveProduct(new Product { CategoryId = cat.Id, Name = "Test Chak-chak", Price = 20000, Unit = "pors", IsAvailable = true });
            var product = DatabaseService.GetAllProducts().Single(p => p.Name == "Test Chak-chak");
            // The admin list counts the one product, and while that product exists DeleteCategory
            // returns false.
            Assert.Equal(1, DatabaseService.GetAllCategoriesAdmin().Single(c => c.Id == cat.Id).ProductCount);
            Assert.False(DatabaseService.DeleteCategory(cat.Id));

            DatabaseService.DeleteProduct(product.Id);
            Assert.True(DatabaseService.DeleteCategory(cat.Id));
            Assert.DoesNotContain(DatabaseService.GetAllCategories(), c => c.Id == cat.Id);
        }

        [Fact]
        public void Product_SaveToggleAvailabilityAndDelete()
        {
            DatabaseService.SaveProduct(new Product { CategoryId = 2, Name = "Test Norin", Price = 38000, Unit = "pors", IsAvailable = true });
            var product = DatabaseService.GetAllProducts().Single(p => p.Name == "Test Norin");
            Assert.Equal(38000m, product.Price);

            product.Price = 40000;
            // Saving a product that already has an Id updates that product.
            DatabaseService.SaveProduct(product);
            // Availability changes through its own call, separately from SaveProduct.
            DatabaseService.ToggleProductAvailability(product.Id, false);
            var updated = DatabaseService.GetAllProducts().Single(p => p.Id == product.Id);
            Assert.Equal(40000m, updated.Price);
            Assert.False(updated.IsAvailable);

            DatabaseService.DeleteProduct(product.Id);
            Assert.DoesNotContain(DatabaseService.GetAllProducts(), p => p.Id == product.Id);
        }

        [Fact]
        public void Modifiers_GeneralPlusOwnCategory_ToggleAndDelete()
        {
            DatabaseService.SaveModifier(new ProductModifier { Name = "Test Kaboblar sousi", Price = 3000, CategoryId = 3, IsAvailable = true });
            var mod = DatabaseService.GetAllModifiersAdmin().Single(m => m.Name == "Test Kaboblar sousi");
            Assert.Equal("Kaboblar", mod.CategoryName);

            // A category's modifiers include its own and the general ones with CategoryId 0, such
            // as the seeded Piyozsiz; another category's modifiers are left out.
            var forKabob = DatabaseService.GetModifiersForCategory(3);
            Assert.Contains(forKabob, m => m.Id == mod.Id);
            Assert.Contains(forKabob, m => m.Name == "Piyozsiz" && m.CategoryId == 0);
            Assert.DoesNotContain(DatabaseService.GetModifiersForCategory(6), m => m.Id == mod.Id);

            // A disabled modifier drops out of the per-category list but stays in the admin list
            // with IsAvailable false.
            DatabaseService.ToggleModifierAvailability(mod.Id, false);
            Assert.DoesNotContain(DatabaseService.GetModifiersForCategory(3), m => m.Id == mod.Id);
            Assert.False(DatabaseService.GetAllModifiersAdmin().Single(m => m.Id == mod.Id).IsAvailable);

            DatabaseService.DeleteModifier(mod.Id);
            Assert.DoesNotContain(DatabaseService.GetAllModifiersAdmin(), m => m.Id == mod.Id);
        }
    }
}
