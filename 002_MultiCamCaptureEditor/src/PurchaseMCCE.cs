/*
 * Drives the purchase of one store product, found by a fixed internal name through the
 * PurchaseItem lookups. Each static entry point creates a throwaway instance and calls its private
 * worker, because the inherited helpers are instance methods. TryToPurchase fetches the product
 * item and makes sure its thumbnail file is on disk, downloading it once if missing. It then fills
 * an UpgradeMCCEWindow with the item's title, descriptions, badge and prices. If the dialog
 * returns true, Purchase records a click through TrackUserAction and starts the buy-and-install
 * flow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

using IPPCS;
using System.IO;

namespace MultiCamCaptureEditor
{
    public class PurchaseMCCE : PurchaseItem
    {
        /// <summary>
        /// _MCCEInstallerKey is passed to Do as a non-empty install key, so Purchase always takes
        /// the BuyAndInstallItem path.
        /// </summary>
        private const string _MCCEInstallerKey = "g_installKeyWin32";
        private const string _MCCEDescribeKey = "g_description";
        private const string _MCCETypeDescribeKey = "g_typeDescription";
        private const string _MCCESavingsBadgeKey = "g_savingsBadge";
        /// <summary>
        /// Serves both as the metadata key that holds the thumbnail URL and as the download key
        /// given to DownloadLibraryItem.
        /// </summary>
        private const string _MCCEThumbnailDownLoadKey = "thumbnail";
        private const string _MCCETitleKey = "title";

        private const string _MCCENodeName = "Software";
        /// <summary>
        /// GetMCCItem looks for this internal name, and the first item in depth-first order that
        /// carries it is treated as the product.
        /// </summary>
        private const string _MCCEInternelNameValue = "MultiCam_Capture_WP";

        /// <summary>
        /// The braces are literal text, not format placeholders, so id "abc" gives
        /// "purchaseItem:{{abc}}"; a null or empty id gives an empty string.
        /// </summary>
        private string GetTrackingItemName(string itemId)
        {
            if(string.IsNullOrEmpty(itemId))
            {
                return string.Empty;
            }

            return "purchaseItem:{{" + itemId + "}}";
        }

        /// <summary>
        /// An empty source yields empty extra info, which makes Purchase skip tracking.
        /// </summary>
        private string GeTextraInfo(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            return "UIState=" + source;
        }

        /// <summary>
        /// Builds a local path from the last segment of the thumbnail URL and returns it only if
        /// that file already exists; otherwise returns an empty string. Example: in "a/b/c.png" the
        /// last '/' is at 3, so fileName is "c.png"; with no '/', LastIndexOf gives -1 and the
        /// whole string is kept.
        /// </summary>
        private string GetThumbnailPath(IPP_Item item)
        {
            IPP_Metadata? metaData = item.metadata_list.Find(
                delegate(IPP_Metadata metadata)
                {
                    return (metadata.key == _MCCEThumbnailDownLoadKey);
                });

            String url = metaData == null ? String.Empty : metaData.Value.value ?? String.Empty;

            int dirIndex = url.LastIndexOf('/') + 1;

            String fileName = url.Substring(dirIndex, url.Length - dirIndex);

            String path = ThumbnailDownLoadPath + fileName;
            // An empty URL leaves fileName empty, so path names the folder itself; File.Exists
            // reports false for that, and an empty string is returned.
            if(!File.Exists(path))
            {
                return String.Empty;
            }

            return path;
        }

        /// <summary>
        /// Downloads synchronously (async is false), so the file can be checked right afterwards;
        /// Internal_TryToPurchase ignores this result and checks the file itself.
        /// </summary>
        private bool DownloadThumbnail(String id)
        {
            return DownloadLibraryItem.Download(id,
                                                _MCCEThumbnailDownLoadKey,
                                                ThumbnailDownLoadPath,
                                                false);
        }

        private string GetTitle(IPP_Item item)
        {
            return GetMetaDataString(item, _MCCETitleKey);
        }

        private string GetDescribe(IPP_Item item)
        {
            return GetMetaDataString(item, _MCCEDescribeKey);
        }

        private string GetTypeDescription(IPP_Item item)
        {
            return GetMetaDataString(item, _MCCETypeDescribeKey);
        }

        private string GetSavingsBadge(IPP_Item item)
        {
            return GetMetaDataString(item, _MCCESavingsBadgeKey);
        }

        /// <summary>
        /// Returns the value of the first metadata entry whose key matches; unlike
        /// GetThumbnailPath, it does not turn a null value into an empty string.
        /// </summary>
        private string GetMetaDataString(IPP_Item item, string key)
        {
            IPP_Metadata? metaData
                = item.metadata_list.Find(delegate(IPP_Metadata metadata)
                {
                    return (metadata.key == key);
                }
                );

            return metaData == null ? String.Empty : metaData.Value.value;
        }

        /// <summary>
        /// Fetches the full tree on every call; null when the fetch fails or no item has the
        /// expected internal name.
        /// </summary>
        private IPP_Item GetMCCItem()
        {
            IPP_CategoryNode tree = null;
            if (MultiCamCaptureEditor.PurchaseMCCE.GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            IPP_Item item = GetItemByInternelName(tree, _MCCEInternelNameValue);

            return item;
        }

        /// <summary>
        /// Returns false without showing anything when the product or its thumbnail cannot be
        /// obtained; only a true dialog result leads to Purchase.
        /// </summary>
        private bool Internal_TryToPurchase(System.Windows.Window parent, string source)
        {
            IPP_Item item = GetMCCItem();
            if ( null == item)
            {
                return false;
            }

            string thumbnailPath = GetThumbnailPath(item);
            // Makes one download attempt, then rebuilds the path from the same URL to see whether
            // the file now exists.
            if(thumbnailPath == string.Empty)
            {
                DownloadThumbnail(item.id);
                thumbnailPath = GetThumbnailPath(item);
            }

            if (thumbnailPath == string.Empty)
            {
                return false;
            }

            UpgradeMCCEWindow dialog = new UpgradeMCCEWindow();

            dialog.DataContext = this;
            dialog.Owner = parent;

            dialog.SetThumbnail(thumbnailPath);
            dialog.TitleString = GetTitle(item);
            dialog.Describe = GetDescribe(item);
            dialog.TypeDescription = GetTypeDescription(item);
            dialog.SavingsBadge = GetSavingsBadge(item);

            // With a sale price present, Price shows the list price and SalesPrice the currency
            // code plus the sale price. Otherwise Price gets the null or empty sale price, and
            // SalesPrice the currency plus the list price.
            if (item.sale_price_formated != null && item.sale_price_formated != string.Empty)
            {
                dialog.Price = item.list_price_formated;
                dialog.SalesPrice = item.currency_code + " " + item.sale_price_formated;
            }
            else
            {
                dialog.Price = item.sale_price_formated;
                dialog.SalesPrice = item.currency_code + " " + item.list_price_formated;
            }
            
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (true == dialog.ShowDialog())
            {
                return Purchase(parent, source);
            }

            return false;
        }

        private bool Internal_Install()
        {
            SortedList<String, String> installList = new SortedList<string, string>();
            Window parent = null;
            // Passes a single "Restore_MCCE" entry with an empty path to Restore, with a null
            // parent, and reports true whatever Restore returns.
            installList.Add("Restore_MCCE", String.Empty); 
            MultiCamCaptureEditor.PurchaseMCCE.Restore(parent, installList);

            return true;
        }

        /// <summary>
        /// False when the product item cannot be found; otherwise the purchased flag from the
        /// item's local data.
        /// </summary>
        private bool Internal_IsPurchased()
        {
            IPP_Item item = GetMCCItem();
            if(null == item)
            {
                return false;
            }
            return item.local_data.is_purchased;
        }

        private bool Internal_CanGetItem()
        {
            IPP_Item item = GetMCCItem();
            return ( null != item);
        }

        /// <summary>
        /// Tracking happens only when source is non-empty; the purchase goes ahead either way, and
        /// its result comes from Do.
        /// </summary>
        public bool Purchase(System.Windows.Window parentWindow, String source)
        {
            IPP_Item item = GetMCCItem();
            if (null == item)
            {
                return false;
            }

            string trackingItemName = GetTrackingItemName(item.id);
            string extraInfo = GeTextraInfo(source);

            if (!string.IsNullOrEmpty(trackingItemName) && !string.IsNullOrEmpty(extraInfo))
            {
                TrackUserAction(trackingItemName, IPP_UserActionType.IPP_UAT_CLICK, extraInfo);
            }

            return Do(parentWindow, item.id, _MCCEInstallerKey, null);
        }

        /// <summary>
        /// Builds a new instance on each call, so no state survives between calls; true only when
        /// the product item can be fetched.
        /// </summary>
        static public bool CanGetItem()
        {
            PurchaseMCCE purchase = new PurchaseMCCE();
            return purchase.Internal_CanGetItem();
        }

        static public bool IsPurchased()
        {
            PurchaseMCCE purchase = new PurchaseMCCE();
            return purchase.Internal_IsPurchased();
        }

        /// <summary>
        /// Discards the worker's boolean result, so callers cannot tell a completed purchase from a
        /// cancel.
        /// </summary>
        static public void TryToPurchase(Window parent, String source)
        {
            PurchaseMCCE purchase = new PurchaseMCCE();
            purchase.Internal_TryToPurchase(parent, source);
        }

        /// <summary>
        /// Copies the characters before the first carriage return into output, scanning at most the
        /// smaller of len and nReadCount characters. Returns false and leaves output unchanged when
        /// none is found. Example: "ab\rc" with both limits at 4 gives "ab".
        /// </summary>
        private static bool GetRecordFolder(char[] buf, int len, int nReadCount, ref string output)
        {
            for (int i = 0; i < nReadCount; i++)
            {
                if (i == len)
                {
                    break;
                }

                if (buf[i] == '\r')
                {
                    output = new string(buf, 0, i);
                    return true;
                }

            }

            return false;
        }

        static public bool TryToInstaller()
        {
            PurchaseMCCE purchase = new PurchaseMCCE();
            return purchase.Internal_Install();
        }

        /// <summary>
        /// Built on first read from the per-user roaming application data folder plus a fixed
        /// subfolder ending in a backslash, so file names can be appended directly; the result is
        /// then cached in _ThumbnailDownLoadPath.
        /// </summary>
        static public string ThumbnailDownLoadPath
        {
            get
            {
                if( _ThumbnailDownLoadPath == String.Empty)
                {
                    _ThumbnailDownLoadPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Cyrofen\\MultiCam Capture and Editing\\";
                }

                return _ThumbnailDownLoadPath;
            }
        }

        static public string MCCEInstallerKey
        {
            get { return PurchaseMCCE._MCCEInstallerKey; }
        }

        static public string MCCENodeName
        {
            get { return PurchaseMCCE._MCCENodeName; }
        }

        static string _ThumbnailDownLoadPath = string.Empty;
    }
}
