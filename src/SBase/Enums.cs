/*
 * Shared enums and a small struct used by the data classes.
 */
using System;

namespace SBase
{
    public class Enums
    {
        public enum RateConsts { rates }

        [Flags]
        public enum ShAppTypes { POS = 1 }

        public enum ActivityCategory { System }

        /// <summary>
        /// Stored as integers in SdStockTrans.TransType, from Purchase 0 through Loss 5, so
        /// reordering changes what saved rows mean.
        /// </summary>
        public enum StockTransType { Purchase, Sale, Issue, Transfer, Variance, Loss }
    }

    public class Structs
    {
        public struct CategoryStoragePrinter
        {
            public int CategoryID;
            public int StorageAreaID;
        }
    }
}
