/*
 * Plain row classes that GarletorCache and SdhTerminals fill column by column; an id field read
 * from a NULL column holds -1 because it comes through SQLGetId.
 */
using System.Collections.Generic;

namespace SBase
{
    public class SdhProductType
    {
        public int ProductTypeID;
        public string Name;
        public bool IsActive;
    }
    public class SubCategory
    {
        public int SubCategoryID;
        public int ProductTypeID;
        public string Name;
        public bool IsActive;
    }
    public class SdhProduct
    {
        public int ProductID;
        public int ProductTypeID;
        public int SubCategoryID;
        public int SubCategoryID2;
        public int SubCategoryID3;
        public int SubCategoryID4;
        public int SubCategoryID5;
        public string Name;
        public bool IsActive;
        public bool IsStockItem;
        public bool IsSmallProduct;
        /// <summary>
        /// Read together with IsSmallProduct: the stock close report uses it only for small
        /// products and otherwise stores -1.
        /// </summary>
        public int MasterProductID;
        public bool IsRecipe;
    }
    public class SellingOptions
    {
        public int CommentID;
        public int ProductID;
        public int GroupID;
        public string Comment;
        public decimal Price;
        public decimal Quantity;
        public bool IsActive;
    }
    public class SdhRateName
    {
        public int RateNameID;
        public string Name;
    }
    public class GarletorVenue
    {
        public int DefaultRateNameID;
        public bool IsActive;
    }
    public class SdhTerminal
    {
        public int PosTerminalID;
        /// <summary>
        /// Starts as an empty string, which is what a terminal not found by SdhTerminals.Load
        /// keeps.
        /// </summary>
        public string TermNo = "";
        public string TermName;
        public bool IsActive;
        /// <summary>
        /// Stays null unless SdhTerminals.Load fills it; cached terminals never get it.
        /// </summary>
        public List<int> ProductTypes;
        /// <summary>
        /// Starts empty, and only SdhTerminals.Load adds entries, one per category row.
        /// </summary>
        public List<Structs.CategoryStoragePrinter> CategoryStoragePrinterList = new List<Structs.CategoryStoragePrinter>();
    }
    public class GarletorUser
    {
        public int UserID;
        public string Firstname;
        public string Lastname;
        public string LoginPassword;
        public bool IsActive;
        /// <summary>
        /// A flag set cast straight from the stored integer.
        /// </summary>
        public Enums.ShAppTypes AuthApps;
    }
    public class GarletorPaymentType
    {
        public int PaymentTypeID;
        public string Name;
        public string Description;
        public bool IsActive;
        public bool PosSelectable;
    }
}
