/*
 * Keeps one static list per lookup table, each filled on first access by Load with a single query
 * on a short-lived connection and a row mapper that picks columns by index. Later reads return the
 * same list object until Clear sets every field back to null, and the next access then queries
 * again. ActiveVenue and Terminals reuse the same mechanism: the first reduces the venue list to
 * one row, the second borrows SdhTerminals' query and mapper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public class GarletorCache
    {
        /// <summary>
        /// A null field means the table has not been loaded since start-up or since the last Clear.
        /// </summary>
        private static List<SdhProductType> mProductTypes;
        private static List<SubCategory> mSubCategories;
        private static List<SdhProduct> mProducts;
        private static List<SellingOptions> mSellingOptions;
        private static List<SdhRateName> mRateNames;
        private static List<GarletorVenue> mVenues;
        private static List<SdhTerminal> mTerminals;
        private static List<GarletorUser> mUsers;
        private static List<GarletorPaymentType> mPaymentTypes;

        public static List<SdhProductType> ProductTypes
        {
            get { return Load(ref mProductTypes, "SELECT ProductTypeID,Name,IsActive FROM GarletorProductTypes", (db, tR) => new SdhProductType { ProductTypeID = db.SQLGetId(tR, 0), Name = db.SQLGetString(tR, 1), IsActive = db.SQLGetBoolean(tR, 2) }); }
        }

        public static List<SubCategory> SubCategories
        {
            get { return Load(ref mSubCategories, "SELECT SubCategoryID,ProductTypeID,Name,IsActive FROM GarletorSubCategories", (db, tR) => new SubCategory { SubCategoryID = db.SQLGetId(tR, 0), ProductTypeID = db.SQLGetId(tR, 1), Name = db.SQLGetString(tR, 2), IsActive = db.SQLGetBoolean(tR, 3) }); }
        }

        public static List<SdhProduct> Products
        {
            get
            {
                // Reader indexes must follow the column order of this SELECT, so adding a column
                // means shifting the indexes after it.
                return Load(ref mProducts, "SELECT ProductID,ProductTypeID,SubCategoryID,SubCategoryID2,SubCategoryID3,SubCategoryID4,SubCategoryID5,Name,IsActive,IsStockItem,IsSmallProduct,MasterProductID,IsRecipe FROM GarletorProducts", (db, tR) => new SdhProduct
                {
                    ProductID = db.SQLGetId(tR, 0),
                    ProductTypeID = db.SQLGetId(tR, 1),
                    SubCategoryID = db.SQLGetId(tR, 2),
                    SubCategoryID2 = db.SQLGetId(tR, 3),
                    SubCategoryID3 = db.SQLGetId(tR, 4),
                    SubCategoryID4 = db.SQLGetId(tR, 5),
                    SubCategoryID5 = db.SQLGetId(tR, 6),
                    Name = db.SQLGetString(tR, 7),
                    IsActive = db.SQLGetBoolean(tR, 8),
                    IsStockItem = db.SQLGetBoolean(tR, 9),
                    IsSmallProduct = db.SQLGetBoolean(tR, 10),
                    MasterProductID = db.SQLGetId(tR, 11),
                    IsRecipe = db.SQLGetBoolean(tR, 12)
                });
            }
        }

        public static List<SellingOptions> SellingOptions
        {
            get { return Load(ref mSellingOptions, "SELECT CommentID,ProductID,GroupID,Comment,Price,Quantity,IsActive FROM GarletorSellingOptions", (db, tR) => new SellingOptions { CommentID = db.SQLGetId(tR, 0), ProductID = db.SQLGetId(tR, 1), GroupID = db.SQLGetId(tR, 2), Comment = db.SQLGetString(tR, 3), Price = db.SQLGetDecimal(tR, 4), Quantity = db.SQLGetDecimal(tR, 5), IsActive = db.SQLGetBoolean(tR, 6) }); }
        }

        public static List<SdhRateName> RateNames
        {
            get { return Load(ref mRateNames, "SELECT RateNameID,Name FROM GarletorRateNames", (db, tR) => new SdhRateName { RateNameID = db.SQLGetId(tR, 0), Name = db.SQLGetString(tR, 1) }); }
        }

        public static GarletorVenue ActiveVenue
        {
            // Returns the first active venue in row order; if there is none, it returns a new
            // venue whose DefaultRateNameID is -1, so callers always get an object.
            get { return Load(ref mVenues, "SELECT DefaultRateNameID,IsActive FROM GarletorVenues", (db, tR) => new GarletorVenue { DefaultRateNameID = db.SQLGetId(tR, 0), IsActive = db.SQLGetBoolean(tR, 1) }).FirstOrDefault(a => a.IsActive) ?? new GarletorVenue { DefaultRateNameID = -1 }; }
        }

        public static List<SdhTerminal> Terminals
        {
            // Rows come from SdhTerminals.ReadTerminal, so cached terminals have ProductTypes null
            // and an empty CategoryStoragePrinterList; only SdhTerminals.Load fills those.
            get { return Load(ref mTerminals, SdhTerminals.KSelectTerminals, SdhTerminals.ReadTerminal); }
        }

        public static List<GarletorUser> Users
        {
            // A NULL AuthApps reads as -1 and so casts to a flag value with every bit set.
            get { return Load(ref mUsers, "SELECT UserID,Firstname,Lastname,LoginPassword,IsActive,AuthApps FROM GarletorUsers", (db, tR) => new GarletorUser { UserID = db.SQLGetId(tR, 0), Firstname = db.SQLGetString(tR, 1), Lastname = db.SQLGetString(tR, 2), LoginPassword = db.SQLGetString(tR, 3), IsActive = db.SQLGetBoolean(tR, 4), AuthApps = (Enums.ShAppTypes)db.SQLGetId(tR, 5) }); }
        }

        public static List<GarletorPaymentType> PaymentTypes
        {
            get { return Load(ref mPaymentTypes, "SELECT PaymentTypeID,Name,Description,IsActive,PosSelectable FROM GarletorPaymentTypes", (db, tR) => new GarletorPaymentType { PaymentTypeID = db.SQLGetId(tR, 0), Name = db.SQLGetString(tR, 1), Description = db.SQLGetString(tR, 2), IsActive = db.SQLGetBoolean(tR, 3), PosSelectable = db.SQLGetBoolean(tR, 4) }); }
        }

        /// <summary>
        /// Lists already handed to callers keep their old contents; only later property reads see
        /// fresh data.
        /// </summary>
        public static void Clear()
        {
            mProductTypes = null;
            mSubCategories = null;
            mProducts = null;
            mSellingOptions = null;
            mRateNames = null;
            mVenues = null;
            mTerminals = null;
            mUsers = null;
            mPaymentTypes = null;
        }

        /// <summary>
        /// pList is passed by ref so the loaded list is stored in the caller's static field.
        /// </summary>
        private static List<T> Load<T>(ref List<T> pList, string pSql, Func<IDatabase, DbDataReader, T> pRead)
        {
            if (pList == null)
            {
                // Rows go into a local list first, so a query that throws leaves the field null
                // and the next access tries again.
                List<T> tList = new List<T>();
                using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
                {
                    db.CreateCommand(pSql, null);
                    using (DbDataReader tR = db.ExecuteReader())
                    {
                        while (tR.Read())
                        {
                            // The mapper also gets the handler so it can use the NULL-tolerant
                            // getters.
                            tList.Add(pRead(db, tR));
                        }
                    }
                }
                pList = tList;
            }
            // The same instance is returned each time, so a change one caller makes to it is seen
            // by every later caller.
            return pList;
        }
    }
}
