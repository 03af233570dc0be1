/*
 * Turns the in-memory GarletorCache collections into flat POS transfer objects. Each populated
 * getter keeps active entries, orders them by a display field, copies a few fields into a new DTO
 * and returns a new list. GetPOSCategories is the only getter tied to a terminal: it pairs each
 * active product type with that terminal's category allocations, so one type can appear once per
 * storage area. GetPOSRates follows the ID order returned by SdhRateNames and falls back to the
 * venue default rate. The remaining getters return empty lists, and the classes at the end are
 * plain public-field holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SBase;

namespace BelraBex
{
    public class StandalonePOS
    {
        /// <summary>
        /// Builds one entry per distinct pair of product type and storage area allocated to
        /// terminal pPOSTerminalID. Product types come out in name order, and within a type the
        /// allocations keep the terminal list's order. Returns an empty list when the terminal has
        /// no TermNo, the cache holds no product types, or the terminal's ProductTypes is null.
        /// </summary>
        public static List<POSCategory> GetPOSCategories(int pPOSTerminalID)
        {
            List<POSCategory> tPOSCategoriesList = new List<POSCategory>();
            POSCategory tPOSCategory;

            SdhTerminal tSdhTerminal = SdhTerminals.Load(pPOSTerminalID);
            // The terminal's ProductTypes only gates this block; the entries themselves come from
            // CategoryStoragePrinterList below.
            if(string.IsNullOrEmpty(tSdhTerminal.TermNo) == false && GarletorCache.ProductTypes.Count > 0 && tSdhTerminal.ProductTypes != null)
            {
                //add the product group and product sub category ordering in product type list
                foreach (SdhProductType tProductType in GarletorCache.ProductTypes.OrderBy(a => a.Name).ToList())
                {
                    if (tProductType.IsActive == true)
                    {
                        // Each allocation whose CategoryID equals this product type becomes a
                        // candidate entry, so a type with no allocation on this terminal is left
                        // out entirely.
                        foreach (Structs.CategoryStoragePrinter tAllocation in tSdhTerminal.CategoryStoragePrinterList.Where(a => a.CategoryID == tProductType.ProductTypeID).ToList())
                        {
                            tPOSCategory = new POSCategory();
                            tPOSCategory.ProductTypeID = tProductType.ProductTypeID;
                            tPOSCategory.Name = tProductType.Name;
                            // Storage area IDs of zero or below are not copied, which leaves the
                            // entry's StorageAreaID at 0.
                            if (tAllocation.StorageAreaID > 0)
                            {
                                tPOSCategory.StorageAreaID = tAllocation.StorageAreaID;
                            }
                            // Duplicates are judged by ProductTypeID and StorageAreaID only.
                            // Example: allocations for type 7 with storage areas 0 and -1 both
                            // yield (7, 0), so only the first is added; storage areas 2 and 3
                            // yield two separate entries.
                            if (!tPOSCategoriesList.Exists(a => a.ProductTypeID == tPOSCategory.ProductTypeID && a.StorageAreaID == tPOSCategory.StorageAreaID))
                            {
                                tPOSCategoriesList.Add(tPOSCategory);
                            }
                        }
                    }
                }
            }
            return tPOSCategoriesList;
        }
        /// <summary>
        /// Returns every active cached sub-category in name order, with its ID, parent product type
        /// and name; StorageAreaID is left at its default of 0. An empty cache gives an empty list.
        /// </summary>
        public static List<POSSubCategory> GetPOSSubCategories()
        {
            List<POSSubCategory> tPOSSubCategoryList = new List<POSSubCategory>();
            if (GarletorCache.SubCategories.Count > 0)
            {
                POSSubCategory tPOSSubCategory;
                foreach (SubCategory tSubCategory in GarletorCache.SubCategories.OrderBy(a=>a.Name).ToList())
                {
                    if (tSubCategory.IsActive == true)
                    {
                        tPOSSubCategory = new POSSubCategory();
                        tPOSSubCategory.SubCategoryID = tSubCategory.SubCategoryID;
                        tPOSSubCategory.ProductTypeID = tSubCategory.ProductTypeID;
                        tPOSSubCategory.Name = tSubCategory.Name;
                        if (!tPOSSubCategoryList.Contains(tPOSSubCategory))
                        {
                            tPOSSubCategoryList.Add(tPOSSubCategory);
                        }
                    }
                }
            }
            return tPOSSubCategoryList;
        }
        /// <summary>
        /// Returns every active cached product in name order, carrying its product type and all
        /// five sub-category IDs. StockOnHand is sent as 0 for every product.
        /// </summary>
        public static List<POSProduct> GetPOSProducts()
        {
            List<POSProduct> tPOSProductList = new List<POSProduct>();
            if (GarletorCache.Products.Count > 0)
            {
                POSProduct tPOSProduct;
                foreach (SdhProduct tProduct in GarletorCache.Products.OrderBy(a => a.Name).ToList())
                {
                    if (tProduct.IsActive == true)
                    {
                        tPOSProduct = new POSProduct();
                        tPOSProduct.ProductID = tProduct.ProductID;
                        tPOSProduct.SubCategoryID = tProduct.SubCategoryID;
                        tPOSProduct.SubCategoryID2 = tProduct.SubCategoryID2;
                        tPOSProduct.SubCategoryID3 = tProduct.SubCategoryID3;
                        tPOSProduct.SubCategoryID4 = tProduct.SubCategoryID4;
                        tPOSProduct.SubCategoryID5 = tProduct.SubCategoryID5;
                        tPOSProduct.ProductTypeID = tProduct.ProductTypeID;
                        tPOSProduct.IsStockItem = false;
                        tPOSProduct.Name = tProduct.Name;
                        tPOSProduct.StockOnHand = 0;
                        // Small products count as stock items too: the flag is true when either
                        // IsStockItem or IsSmallProduct is set on the cached product.
                        tPOSProduct.IsStockItem = (tProduct.IsStockItem || tProduct.IsSmallProduct);
                        if (!tPOSProductList.Contains(tPOSProduct))
                        {
                            tPOSProductList.Add(tPOSProduct);
                        }
                    }
                }
            }
            return tPOSProductList;
        }
        /// <summary>
        /// Maps each active selling option to a modifier in comment-text order, copying its price,
        /// quantity, product ID and group ID unchanged.
        /// </summary>
        public static List<POSModifier> GetPOSModifiers()
        {
            List<POSModifier> tPOSModifier = new List<POSModifier>();
            if (GarletorCache.SellingOptions.Count > 0)
            {
                POSModifier tIndivPOSModifier;
                foreach (SellingOptions tSellingOptions in GarletorCache.SellingOptions.OrderBy(a => a.Comment).ToList())
                {
                    if (tSellingOptions.IsActive == true)
                    {
                        tIndivPOSModifier = new POSModifier();
                        tIndivPOSModifier.CommentID = tSellingOptions.CommentID;
                        tIndivPOSModifier.Comment = tSellingOptions.Comment;
                        tIndivPOSModifier.Price = tSellingOptions.Price;
                        tIndivPOSModifier.ProductID = tSellingOptions.ProductID;
                        tIndivPOSModifier.Quantity = tSellingOptions.Quantity;
                        tIndivPOSModifier.GroupID = tSellingOptions.GroupID;
                        if (!tPOSModifier.Contains(tIndivPOSModifier))
                        {
                            tPOSModifier.Add(tIndivPOSModifier);
                        }
                    }
                }
            }
            return tPOSModifier;
        }
        /// <summary>
        /// Builds the POS rate list in the order of the IDs returned by GetRateNameIDs, not by
        /// name, and keeps only IDs that also exist in the cached rate names.
        /// </summary>
        public static List<POSRate> GetPOSRates()
        {
            List<POSRate> tPOSRatesList = new List<POSRate>();
            if (GarletorCache.RateNames.Count > 0)
            {
                // Rate name ID 1 is never taken from the ID list, though the fallback below can
                // still add it when it is the venue default.
                const int KDefaultRateNameID = 1;
                POSRate tPOSRate;
                List<int> tPOSRateNameIds = SdhRateNames.GetRateNameIDs(-1, -1, Enums.RateConsts.rates, false, false, Enums.ShAppTypes.POS);
                if (tPOSRateNameIds != null)
                {
                    for (int i = 0; i < tPOSRateNameIds.Count; i++)
                    {
                        foreach (SdhRateName tRateName in GarletorCache.RateNames)
                        {
                            // The break after a match ends the cache scan for this ID, so at most
                            // one entry is added per ID. Example: IDs [1, 3, 5] with cached rate
                            // names 1 and 3 give a list holding only 3.
                            if (tPOSRateNameIds[i] == tRateName.RateNameID && tRateName.RateNameID!=KDefaultRateNameID)
                            {
                                tPOSRate = new POSRate();
                                tPOSRate.ID = tRateName.RateNameID;
                                tPOSRate.Name = tRateName.Name;
                                if (tPOSRatesList.Contains(tPOSRate))
                                {
                                    break;
                                }
                                else
                                {
                                    tPOSRatesList.Add(tPOSRate);
                                }
                                break;
                            }
                        }
                    }
                }
                // When nothing survived above, including when GetRateNameIDs returned null, the
                // list falls back to the single cached rate name matching the active venue's
                // DefaultRateNameID; if that ID is not cached the result stays empty.
                if (tPOSRatesList.Count <= 0)
                {
                    foreach (SdhRateName tRateName in GarletorCache.RateNames)
                    {
                        if (GarletorCache.ActiveVenue.DefaultRateNameID == tRateName.RateNameID)
                        {
                            tPOSRate = new POSRate();
                            tPOSRate.ID = tRateName.RateNameID;
                            tPOSRate.Name = tRateName.Name;
                            if (tPOSRatesList.Contains(tPOSRate))
                            {
                                break;
                            }
                            else
                            {
                                tPOSRatesList.Add(tPOSRate);
                            }
                            break;
                        }
                    }
                }
            }
            return tPOSRatesList;
        }
        /// <summary>
        /// Returns active terminals in name order, excluding three reserved names. TermName is
        /// upper-cased before the comparison, so "terminal 1" or "PosAdmin" are excluded as well.
        /// </summary>
        public static List<POSTerminal> GetPOSTerminals()
        {
            List<POSTerminal> tPOSTerminal = new List<POSTerminal>();
            if (GarletorCache.Terminals.Count > 0)
            {
                POSTerminal tIndividualTerminal;
                foreach (SdhTerminal tTerminal in GarletorCache.Terminals.OrderBy(a => a.TermName).ToList())
                {
                    if (tTerminal.IsActive == true)
                    {
                        if (tTerminal.TermName.ToUpper() != "TERMINAL 1" && tTerminal.TermName.ToUpper() != "TERMINAL 2" && tTerminal.TermName.ToUpper() != "POSADMIN")
                        {
                            tIndividualTerminal = new POSTerminal();
                            tIndividualTerminal.TermNo = tTerminal.TermNo;
                            tIndividualTerminal.TermName = tTerminal.TermName;
                            tIndividualTerminal.PosTerminalID = tTerminal.PosTerminalID;
                            if (!tPOSTerminal.Contains(tIndividualTerminal))
                            {
                                tPOSTerminal.Add(tIndividualTerminal);
                            }
                        }
                    }
                }
            }
            return tPOSTerminal;
        }
        /// <summary>
        /// Returns active users in last-name order whose AuthApps flags include the POS bit; the
        /// bitwise AND means other app flags set alongside it make no difference.
        /// </summary>
        public static List<POSUser> GetPOSUsers()
        {
            List<POSUser> tPOSUser = new List<POSUser>();
            if (GarletorCache.Users.Count > 0)
            {
                POSUser tIndividualUser;
                foreach (GarletorUser tGarletorUser in GarletorCache.Users.OrderBy(a => a.Lastname).ToList())
                {
                    if (tGarletorUser.IsActive == true)
                    {
                        if ((tGarletorUser.AuthApps & Enums.ShAppTypes.POS) != 0)
                        {
                            // The comparison is case-sensitive because ignoreCase is false, so
                            // only a password of exactly "CRS" excludes the user and "crs" is
                            // kept.
                            if (string.Compare(tGarletorUser.LoginPassword, "CRS", false) != 0)
                            {
                                tIndividualUser = new POSUser();
                                tIndividualUser.UserID = tGarletorUser.UserID;
                                tIndividualUser.Firstname = tGarletorUser.Firstname;
                                tIndividualUser.Lastname = tGarletorUser.Lastname;
                                // The login password is copied into the DTO as it is stored in the
                                // cache.
                                tIndividualUser.Password = tGarletorUser.LoginPassword;
                                if (!tPOSUser.Contains(tIndividualUser))
                                {
                                    tPOSUser.Add(tIndividualUser);
                                }
                            }
                        }
                    }
                }
            }
            return tPOSUser;
        }
        /// <summary>
        /// Returns payment types that are both active and PosSelectable, in name order, with ID,
        /// name and description.
        /// </summary>
        public static List<POSPaymentType> GetPOSPaymentTypes()
        {
            List<POSPaymentType> tPOSPaymentType = new List<POSPaymentType>();
            if (GarletorCache.PaymentTypes.Count > 0)
            {
                POSPaymentType tIndividualPaymentTypes;
                foreach (GarletorPaymentType tGarletorPaymentType in GarletorCache.PaymentTypes.OrderBy(a => a.Name).ToList())
                {
                    if (tGarletorPaymentType.IsActive == true && tGarletorPaymentType.PosSelectable)
                    {
                        {
                            tIndividualPaymentTypes = new POSPaymentType();
                            tIndividualPaymentTypes.PaymentTypeID = tGarletorPaymentType.PaymentTypeID;
                            tIndividualPaymentTypes.Name = tGarletorPaymentType.Name;
                            tIndividualPaymentTypes.Description = tGarletorPaymentType.Description;
                            if (!tPOSPaymentType.Contains(tIndividualPaymentTypes))
                            {
                                tPOSPaymentType.Add(tIndividualPaymentTypes);
                            }
                        }
                    }
                }
            }
            return tPOSPaymentType;
        }
        /// <summary>
        /// This getter and the seven after it each return a new empty list, so callers get zero
        /// entries for these data sets rather than null.
        /// </summary>
        public static List<POSRateName> GetPOSRateNames()
        {
            List<POSRateName> mList = new List<POSRateName>();
            return mList;
        }

        public static List<POSSetting> GetPOSSettings()
        {
            List<POSSetting> mList = new List<POSSetting>();
            return mList;
        }
        public static List<POSSecurity> GetPOSSecurities()
        {
            List<POSSecurity> mList = new List<POSSecurity>();
            return mList;
        }
        public static List<POSAccount> GetPOSAccounts()
        {
            List<POSAccount> mList = new List<POSAccount>();
            return mList;
        }
        public static List<POSReservation> GetPOSReservations()
        {
            List<POSReservation> mList = new List<POSReservation>();
            return mList;
        }
        public static List<POSPayoutReason> GetPOSPayoutReasons()
        {
            List<POSPayoutReason> mList = new List<POSPayoutReason>();
            return mList;
        }
        public static List<POSDiscountReason> GetPOSDiscountReasons()
        {
            List<POSDiscountReason> mList = new List<POSDiscountReason>();
            return mList;
        }
        public static List<POSTax> GetPOSTaxes()
        {
            List<POSTax> mList = new List<POSTax>();
            return mList;
        }
    }
    public class POSRateName
    {
        public string Name;
        public int ID;
    }
    public class POSSetting
    {
        public string Name;
        public int ID;
    }
    public class POSSecurity
    {
        public string Name;
        public int ID;
    }
    public class POSAccount
    {
        public string Name;
        public int ID;
    }
    public class POSReservation
    {
        public string Name;
        public int ID;
    }
    public class POSPayoutReason
    {
        public string Name;
        public int ID;
    }
    public class POSDiscountReason
    {
        public string Name;
        public int ID;
    }
    public class POSTax
    {
        public string Name;
        public int ID;
    }
    /// <summary>
    /// ID holds the rate name ID; GetPOSRates fills both fields from the cached rate name.
    /// </summary>
    public class POSRate
    {
        public string Name;
        public int ID;
    }
    public class POSTerminal
    {
        public string TermNo;
        public string TermName;
        public int PosTerminalID;
    }
    public class POSUser
    {
        public int UserID;
        public string Firstname;
        public string Lastname;
        public string Password;
    }
    public class POSPaymentType
    {
        public int PaymentTypeID;
        public string Name;
        public string Description;
    }
    public class POSCategory
    {
        public string Name;
        public int ProductTypeID;
        /// <summary>
        /// Zero when the terminal allocation carried no positive storage area, as set in
        /// GetPOSCategories.
        /// </summary>
        public int StorageAreaID;
    }
    public class POSSubCategory
    {
        public string Name;
        public int SubCategoryID;
        public int ProductTypeID;
        public int StorageAreaID;
    }
    public class POSProduct
    {
        public string Name;
        public int ProductID;
        public int ProductTypeID;
        public int SubCategoryID;
        public int SubCategoryID2;
        public int SubCategoryID3;
        public int SubCategoryID4;
        public int SubCategoryID5;
        /// <summary>
        /// Set from the cached product's stock-item or small-product flag in GetPOSProducts.
        /// </summary>
        public bool IsStockItem;
        public decimal StockOnHand;
    }
    public class POSModifier
    {
        public int CommentID;
        public int ProductID;
        public int GroupID;
        public string Comment;
        public decimal Price;
        public decimal Quantity;
    }
}
