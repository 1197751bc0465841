// Stand-in for the in-product purchase SDK (namespace IPPCS), a billing service that can't be
// had here. It answers unpaid: its catalogue offers nothing, nothing is purchased, a buy is
// refused and no content can be installed. Only a test's own call to MarkPurchasedForTest can
// record a purchase; no setting, file or key can.
using System;
using System.Collections.Generic;

namespace IPPCS
{
    public enum IPP_Result
    {
        IPP_RESULT_SUCCESS = 0,
        IPP_RESULT_FAILED,
        IPP_RESULT_PURCHASE_REFUSED
    }

    public enum IPP_RestoreType
    {
        IPP_REST_ONLY_RESTORE = 0,
        IPP_REST_IPS
    }

    public enum IPP_UserActionType
    {
        IPP_UAT_CLICK = 0
    }

    public struct IPP_Metadata
    {
        public string key;
        public string value;
    }

    public class IPP_LocalData
    {
        public bool is_purchased;
    }

    public class IPP_Item
    {
        public string id;
        public string internal_name;
        public string list_price_formated;
        public string sale_price_formated;
        public string currency_code;
        public List<IPP_Metadata> metadata_list = new List<IPP_Metadata>();
        public IPP_LocalData local_data = new IPP_LocalData();
    }

    public class IPP_CategoryNode
    {
        public string id;
        public List<IPP_CategoryNode> children = new List<IPP_CategoryNode>();
        public List<IPP_Item> item_list = new List<IPP_Item>();
        public List<IPP_Metadata> metadata_list = new List<IPP_Metadata>();
    }

    public static class IPPAdapter
    {
        private static readonly IPP_CategoryNode _catalogue = new IPP_CategoryNode() { id = "root" };

        public static IPP_Result Initialize(string applicationKey, string languageCode, string storeDataFolderPath, bool online, string additionalAppInfo)
        {
            return IPP_Result.IPP_RESULT_SUCCESS;
        }

        public static IPP_Result Uninitialize()
        {
            return IPP_Result.IPP_RESULT_SUCCESS;
        }

        /// <summary>The catalogue: empty unless a test has recorded a purchase.</summary>
        public static IPP_Result GetItems(out IPP_CategoryNode categories)
        {
            categories = _catalogue;
            return IPP_Result.IPP_RESULT_SUCCESS;
        }

        /// <summary>Refused: nothing can be bought.</summary>
        public static IPP_Result Buy(IntPtr ownerWindow, string itemId, object callback)
        {
            return IPP_Result.IPP_RESULT_PURCHASE_REFUSED;
        }

        /// <summary>Refused: nothing can be bought.</summary>
        public static IPP_Result BuyAndInstallItem(IntPtr ownerWindow, string itemId, object callback, string installKey, string installFolderPath)
        {
            return IPP_Result.IPP_RESULT_PURCHASE_REFUSED;
        }

        /// <summary>Fails: no content can be fetched here.</summary>
        public static IPP_Result Install(string itemId, string installKey, string installFolderPath, object progressCallback, bool async, object userData)
        {
            return IPP_Result.IPP_RESULT_FAILED;
        }

        public static IPP_Result TrackUserAction(string trackingItemName, IPP_UserActionType actionType, string extraInfo)
        {
            return IPP_Result.IPP_RESULT_SUCCESS;
        }

        /// <summary>
        /// For tests only: puts the item in the catalogue as purchased. Nothing in the program
        /// calls this.
        /// </summary>
        public static void MarkPurchasedForTest(IPP_Item item)
        {
            item.local_data.is_purchased = true;
            _catalogue.item_list.Add(item);
        }
    }
}
