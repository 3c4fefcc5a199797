/*
 * A purchase receipt recording the product, the purchase time in UTC, receipt info, token and
 * device type; GetUserId returns the lower-case userId field.
 */
using System;

namespace RalteLix.Common.Models.Tx
{
    public class PurchaseReceipt : IUserCentricEntity
    {
        public int userId { get; set; }

        public DateTime PurchaseDateUtc { get; set; }

        public string ProductName { get; set; }

        public string ReceiptInfo { get; set; }

        public string PurchaseToken { get; set; }

        public string DeviceType { get; set; }

        public int GetUserId()
        {
            return userId;
        }
    }
}
