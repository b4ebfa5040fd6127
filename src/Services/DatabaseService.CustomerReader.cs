/*
 * Maps the current row of an open SQLite reader to a Customer. It replaces database nulls with
 * defaults and parses the stored visit and creation dates from text.
 */
using System;
using System.Data.SQLite;
using AlteDex.Models;

namespace AlteDex.Services
{
    public static partial class DatabaseService
    {
        #region Customers

        private static Customer ReadCustomerFromReader(SQLiteDataReader r)
        {
            // Null text columns become empty strings and null numbers become zero, except
            // CashbackPercent, which defaults to 5.0. IsBlocked is true only when the column holds
            // 1.
            Customer c = new Customer
            {
                Id = Convert.ToInt32(r["Id"]),
                Name = r["Name"] != DBNull.Value ? r["Name"].ToString() : "",
                Phone = r["Phone"] != DBNull.Value ? r["Phone"].ToString() : "",
                CardNumber = r["CardNumber"] != DBNull.Value ? r["CardNumber"].ToString() : "",
                BonusBalance = r["BonusBalance"] != DBNull.Value ? Convert.ToDecimal(r["BonusBalance"]) : 0m,
                CashbackPercent = r["CashbackPercent"] != DBNull.Value ? Convert.ToDecimal(r["CashbackPercent"]) : 5.0m,
                TotalSpent = r["TotalSpent"] != DBNull.Value ? Convert.ToDecimal(r["TotalSpent"]) : 0m,
                VisitsCount = r["VisitsCount"] != DBNull.Value ? Convert.ToInt32(r["VisitsCount"]) : 0,
                Notes = r["Notes"] != DBNull.Value ? r["Notes"].ToString() : "",
                IsBlocked = r["IsBlocked"] != DBNull.Value && Convert.ToInt32(r["IsBlocked"]) == 1
            };

            DateTime tempDate;
            // Dates are read as text and parsed with the current culture. A null or unparseable
            // value leaves LastVisit or CreatedAt unassigned by this method.
            if (r["LastVisit"] != DBNull.Value &&
                DateTime.TryParse(r["LastVisit"].ToString(), out tempDate))
            {
                c.LastVisit = tempDate;
            }
            if (r["CreatedAt"] != DBNull.Value &&
                DateTime.TryParse(r["CreatedAt"].ToString(), out tempDate))
            {
                c.CreatedAt = tempDate;
            }
            return c;
        }

        #endregion
    }
}
