/*
 * Passes straight through to DatabaseService: each method returns the matching query result
 * unchanged, so the "default" data is whatever the database currently holds.
 */
using System.Collections.Generic;
using AlteDex.Models;

namespace AlteDex.Services
{
    public static class DataService
    {
        public static List<Category> GetDefaultCategories()
        {
            return DatabaseService.GetAllCategories();
        }

        public static List<Product> GetDefaultProducts()
        {
            return DatabaseService.GetAllProducts();
        }

        public static List<RestaurantTable> GetDefaultTables()
        {
            return DatabaseService.GetAllTables();
        }

        public static List<Employee> GetDefaultEmployees()
        {
            return DatabaseService.GetAllEmployees();
        }

        /// <summary>
        /// Despite the name, returns only today's receipts rather than every stored receipt.
        /// </summary>
        public static List<Receipt> GetDefaultReceipts()
        {
            return DatabaseService.GetTodayReceipts();
        }
    }
}
