/*
 * Wraps the IPPAdapter store library for the application: process-wide setup and teardown, a
 * locked fetch of the store's category tree, and purchase, install and usage-tracking calls.
 * InitializeIPP must succeed before the other adapter calls are used, and UninitializeIPP ends
 * that state. The tree lookup helpers fetch the whole tree through GetItems and then walk it with
 * private recursive searches. Each search checks a node's own entries before descending into its
 * children in order, so the first match in depth-first order is returned. The static dictionaries
 * are shared by all instances: RestorePurchasesCallback reads per-item install keys and paths of
 * the form GetAllItems builds, and records handled ids for GetRestoredList.
 */
using System;
using System.Collections.Generic;

using IPPCS;
using System.Windows.Interop;
using System.Windows;
using Microsoft.Win32;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// Every field is static, so instances carry no state of their own; instance methods are
    /// reached through derived classes such as PurchaseMCCE.
    /// </summary>
    public class PurchaseItem
    {
        /// <summary>
        /// Set only after IPPAdapter.Initialize reports success and cleared only after
        /// IPPAdapter.Uninitialize does, so a failed call leaves the previous state in place.
        /// </summary>
        private static bool _isIPPInitialized = false;
        /// <summary>
        /// Maps an item id to an (install key, install folder path) pair; RestorePurchasesCallback
        /// treats a null or empty key as meaning the item has no installer.
        /// </summary>
        private static SortedList<String, KeyValuePair<String, String>> _Dict_ID_Data = new SortedList<string, KeyValuePair<string, string>>();
        /// <summary>
        /// Item id to install key for each item RestorePurchasesCallback has found in
        /// _Dict_ID_Data; handed out as-is by GetRestoredList.
        /// </summary>
        private static SortedList<String, String> _Dict_ID_Key = new SortedList<string, string>();
        /// <summary>
        /// Serializes calls to IPPAdapter.GetItems across threads; only the fetch is locked, and
        /// callers walk the returned tree outside the lock.
        /// </summary>
        private static object IppGetItemLock = new object();

        /// <summary>
        /// Every tree lookup in this class goes through here; callers must check the result before
        /// touching the out tree.
        /// </summary>
        public static IPP_Result GetItems(string currencyCode, out IPP_CategoryNode categoriesOut)
        {
            lock (IppGetItemLock)
            {
                return IPPAdapter.GetItems(out categoriesOut);
            }
        }

        //Call this before use IPP*
        public static bool InitializeIPP()
        {
            // Returns false both when setup was already done and when the adapter fails, so false
            // alone does not mean IPP is unusable.
            if (_isIPPInitialized)
            {
                return false;
            }


            String applicationKey = "YOUR_IPP_APPLICATION_KEY";

            // The UI language comes from the registry through GetLanguage and is an empty string
            // when the application's registry key is absent.
            String UISLanguageCode = GetLanguage();

            String additionalAppInfo = "Application=MultiCam Capture and Editing Startup";

            // Store data lives in a fixed subfolder of the all-users application data folder, so
            // every Windows account on the machine shares it.
            String storeDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                        + "\\Cyrofen\\Cyrofen MultiCam Capture Lite\\IPP";

            // Only IPP_RESULT_SUCCESS marks the library as ready; any other result returns false
            // and leaves a later call free to try again.
            if (IPPAdapter.Initialize(applicationKey, UISLanguageCode, storeDataFolderPath, false, additionalAppInfo) == IPP_Result.IPP_RESULT_SUCCESS)
            {
                _isIPPInitialized = true;
            }

            return _isIPPInitialized;
        }

        public static bool UninitializeIPP()
        {
            // Mirrors InitializeIPP: false when nothing was initialized, true only when the
            // adapter's teardown succeeded and the flag was cleared.
            if (!_isIPPInitialized)
            {
                return false;
            }

            if (IPPAdapter.Uninitialize() == IPP_Result.IPP_RESULT_SUCCESS)
            {
                _isIPPInitialized = false;
            }
            return !(_isIPPInitialized);
        }

        public static bool Restore(Window parentWindow, SortedList<String, String> restoreList )
        {
            return false;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers see later additions made by
        /// RestorePurchasesCallback, and changes they make are seen there too.
        /// </summary>
        public static SortedList<String, String> GetRestoredList()
        {
            return _Dict_ID_Key;
        }

        /// <summary>
        /// Maps the numeric LanguageID stored under the application's registry key to the
        /// two-letter code that IPPAdapter.Initialize receives.
        /// </summary>
        private static String GetLanguage()
        {
            String language = String.Empty;

            String rootPath = App.ApplicationRegKeyPath;

            // Registry.GetValue gives null when the key itself is missing, and the " " default
            // when the key exists but the value does not; only the null case leaves language
            // empty.
            object languageIDObject = Registry.GetValue(rootPath, "LanguageID", " ");

            if (languageIDObject != null)
            {
                int languageID;
                // A failed parse leaves languageID at 0. This includes a value stored as a number
                // rather than a string, where the as-cast gives null. Example: the string "1031"
                // parses to 1031 and gives "DE", while the " " default gives 0 and "EN".
                Int32.TryParse(languageIDObject as String, out languageID);

                switch (languageID)
                {
                    case 1028:
                        language = "CT";
                        break;

                    case 1029:
                        language = "CZ";
                        break;

                    case 1030:
                        language = "DA";
                        break;

                    case 1031:
                        language = "DE";
                        break;

                    case 1033:
                        language = "EN";
                        break;

                    case 1034:
                        language = "ES";
                        break;

                    case 1035:
                        language = "SU";
                        break;

                    case 1036:
                        language = "FR";
                        break;

                    case 1040:
                        language = "IT";
                        break;

                    case 1041:
                        language = "JP";
                        break;

                    case 1043:
                        language = "NL";
                        break;

                    case 1045:
                        language = "PL";
                        break;

                    case 1049:
                        language = "RU";
                        break;

                    case 1053:
                        language = "SV";
                        break;

                    case 2052:
                        language = "CS";
                        break;

                    // Any id not listed above, including 0 from a failed parse, falls back to
                    // "EN".
                    default:
                        language = "EN";
                        break;
                }
            }

            return language;
        }



        /// <summary>
        /// Returns the first item, in depth-first order, that has a metadata entry equal to data in
        /// both key and value; null when no item matches.
        /// </summary>
        IPP_Item GetItemByMetadata(IPP_CategoryNode tree, IPP_Metadata data)
        {
            for (int index = 0; index < tree.item_list.Count; index++)
            {
                IPP_Item item = tree.item_list[index];
                for (int mdIndex = 0; mdIndex < item.metadata_list.Count; mdIndex++)
                {
                    IPP_Metadata data_info = item.metadata_list[mdIndex];
                    if (data_info.key == data.key &&
                        data_info.value == data.value)
                    {
                        return item;
                    }
                }
            }

            for (int index = 0; index < tree.children.Count; index++)
            {
                IPP_CategoryNode node_info = tree.children[index];
                IPP_Item item = GetItemByMetadata(node_info, data);
                if (null != item)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search on item id: this node's items first, then each child's subtree in
        /// order; null when no item matches.
        /// </summary>
        IPP_Item GetItemByID(IPP_CategoryNode tree, String item_id)
        {
            for (int index = 0; index < tree.item_list.Count; index++)
            {
                IPP_Item item = tree.item_list[index];
                if (item.id == item_id)
                {
                    return item;
                }
            }

            for (int index = 0; index < tree.children.Count; index++)
            {
                IPP_CategoryNode tmp = tree.children[index];
                IPP_Item item = GetItemByID(tmp, item_id);
                if (null != item)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Same traversal as GetItemByID but matches internal_name; PurchaseMCCE uses it to find
        /// its product item.
        /// </summary>
        protected IPP_Item GetItemByInternelName(IPP_CategoryNode tree, String item_name)
        {
            for (int index = 0; index < tree.item_list.Count; index++)
            {
                IPP_Item item = tree.item_list[index];
                if (item.internal_name == item_name)
                {
                    return item;
                }
            }

            for (int index = 0; index < tree.children.Count; index++)
            {
                IPP_CategoryNode tmp = tree.children[index];
                IPP_Item item = GetItemByInternelName(tmp, item_name);
                if (null != item)
                {
                    return item;
                }
            }

            return null;

        }

        /// <summary>
        /// Unlike the item searches, this checks the node itself first, so the root can match, and
        /// a null tree returns null.
        /// </summary>
        private static IPP_CategoryNode GetCategoryNodeByID(IPP_CategoryNode tree, String categoryNode_id)
        {
            if (null != tree)
            {
                if (tree.id == categoryNode_id)
                {
                    return tree;
                }

                for (int index = 0; index < tree.children.Count; index++)
                {
                    IPP_CategoryNode tmp = GetCategoryNodeByID(tree.children[index], categoryNode_id);
                    if (null != tmp)
                    {
                        return tmp;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects into itemSet the items of the category whose id equals nodeID and of every
        /// category under it. Until a match is found, findNode is false and nothing is added. The
        /// call that sees the matching child passes true down, so that child and all its
        /// descendants add their items.
        /// </summary>
        Boolean GetItemByID(IPP_CategoryNode tree, String nodeID, Boolean findNode, ref SortedList<String, IPP_Item> itemSet)
        {
            if (findNode)
            {
                for (int itemIndex = 0; itemIndex < tree.item_list.Count; itemIndex++)
                {
                    IPP_Item item = tree.item_list[itemIndex];
                    // SortedList.Add throws ArgumentException on a duplicate key, so an item id
                    // that appears twice in the collected subtree makes the whole call fail.
                    itemSet.Add(item.id, item);
                }
            }

            String parentNodeID = String.Empty;

            for (int category_index = 0; category_index < tree.children.Count; category_index++)
            {
                // parentNodeID is set only in the iteration that found the match, so this ends the
                // loop right after the matching child. Example: for root children A and B with A
                // matching, A's subtree is collected and B is skipped.
                if(parentNodeID == tree.id && findNode)
                {
                    break;
                }

                IPP_CategoryNode node = tree.children[category_index];
                parentNodeID = String.Empty;

                if (!findNode && node.id == nodeID)
                {
                    parentNodeID = tree.id;
                    findNode = true;
                }

                // Passes the current findNode down, so a match at this level turns on collection
                // for that child's whole subtree.
                GetItemByID(node, nodeID, findNode, ref itemSet);

            }
            // The recursive results are not used, so this is true only when findNode came in true
            // or the match is a direct child of tree; a deeper match still fills itemSet.
            return findNode;
        }

        /// <summary>
        /// Adds to nodeIDSet the ids of the direct children, not deeper descendants, of the
        /// category whose id equals nodeID. The root's own id is never compared, only those of its
        /// descendants.
        /// </summary>
        Boolean GetChildrenNodeIDByID(IPP_CategoryNode tree, String nodeID, Boolean findNode, ref List<String> nodeIDSet)
        {
            if (findNode)
            {
                return true;
            }

            for (int category_index = 0; category_index < tree.children.Count; category_index++)
            {
                IPP_CategoryNode node = tree.children[category_index];
                if (!findNode && node.id == nodeID)
                {
                    findNode = true;
                    // Only one level is listed: for a match with children C1 and C2, nodeIDSet
                    // gets C1.id and C2.id but not the ids of their children.
                    for (int child_node_index = 0; child_node_index < node.children.Count; child_node_index++)
                    {
                        nodeIDSet.Add(node.children[child_node_index].id);
                    }
                    break;
                }

                // A recursive call returns true only when it matched among its own direct
                // children, so this stops the search one level above the match. Higher levels
                // carry on but add nothing more as long as ids are unique.
                if (GetChildrenNodeIDByID(node, nodeID, false, ref nodeIDSet))
                {
                    break;
                }
            }
            // True only when the match was a direct child of tree; GetNodeIDs ignores this and
            // reads nodeIDSet instead.
            return findNode;
        }


        /// <summary>
        /// Decides how each item is restored. An item in _Dict_ID_Data with a non-empty install key
        /// is restored by installing with that key and folder; anything else is only restored. The
        /// ref parameters are outputs, and true is returned for every item.
        /// </summary>
        private static bool RestorePurchasesCallback(string item_id, IPP_LocalData item_local_data, ref IPP_RestoreType restore_type, ref string install_key, ref string install_folder_path, ref string commandline_vars)
        {
            KeyValuePair<String, String> keyAndPath = new KeyValuePair<string, string>();

            bool isExisted = _Dict_ID_Data.TryGetValue(item_id, out keyAndPath);
        
            if (isExisted)
            {
                if (keyAndPath.Key != null && keyAndPath.Key != String.Empty)
                {
                    restore_type = IPP_RestoreType.IPP_REST_IPS; //Restore in IPS
                    install_key = keyAndPath.Key;
                    install_folder_path = keyAndPath.Value;
                }
                else
                {
                    restore_type = IPP_RestoreType.IPP_REST_ONLY_RESTORE; //Restore From IPP
                }

                // Records only items found in _Dict_ID_Data, possibly with an empty key;
                // SortedList.Add throws if the same item id is handled twice.
                _Dict_ID_Key.Add(item_id, keyAndPath.Key);
            }
            else
            {
                restore_type = IPP_RestoreType.IPP_REST_ONLY_RESTORE; //Restore From IPP
            }

            return true;
        }

        /// <summary>
        /// Fills itemSet with one entry per item id, walking the tree depth-first, and pairs each
        /// item with an install key and download path taken from restoreList. An item keeps its
        /// first entry, and later occurrences of the same id are skipped.
        /// </summary>
        static void GetAllItems(IPP_CategoryNode tree,
                                     ref SortedList<String, KeyValuePair<String, String>> itemSet,
                                     SortedList<String, String> restoreList)
        {
            for (int itemIndex = 0; itemIndex < tree.item_list.Count; itemIndex++)
            {
                IPP_Item item = tree.item_list[itemIndex];

                if (itemSet.ContainsKey(item.id))
                {
                    continue;
                }

                String installKey = String.Empty;
                String downloadPath = String.Empty;

                // The first metadata key that is also a key in restoreList becomes the install
                // key, and its restoreList value becomes the path. Example: metadata keys "a" and
                // "k" with restoreList {"k": "dir1"} give ("k", "dir1"); with no shared key both
                // strings stay empty.
                for (int metadataIndex = 0; metadataIndex < item.metadata_list.Count; metadataIndex++)
                {
                    IPP_Metadata metadataItem = item.metadata_list[metadataIndex];

                    if (restoreList.ContainsKey(metadataItem.key))
                    {
                        installKey = metadataItem.key;
                        restoreList.TryGetValue(installKey, out downloadPath);
                        break;
                    }
                }

                itemSet.Add(item.id, new KeyValuePair<string, string>(installKey, downloadPath));
            }

            for (int childNodeIndex = 0; childNodeIndex < tree.children.Count; childNodeIndex++)
            {
                IPP_CategoryNode node = tree.children[childNodeIndex];
                GetAllItems(node, ref itemSet, restoreList);
            }
        }

      
        /// <summary>
        /// Opens the store's purchase flow owned by parentWindow, or by the application's main
        /// window when it is null. With an install key it buys and installs through
        /// BuyAndInstallItem, passing installFolderPath on, which may be null; without one it only
        /// buys. Returns true only on IPP_RESULT_SUCCESS.
        /// </summary>
        protected bool Do(System.Windows.Window parentWindow, String item_id,
                                       String installKey, String installFolderPath = null,
                                       Boolean checkRegisterInfo = false)
        {
            bool isSucced;

            IntPtr ownerHandle = new WindowInteropHelper(parentWindow == null ? Application.Current.MainWindow : parentWindow).Handle;

            if (installKey != null && installKey != String.Empty)
            {
                IPP_Result result = IPPAdapter.BuyAndInstallItem(ownerHandle, item_id, null, installKey, installFolderPath);
                isSucced = (result == IPP_Result.IPP_RESULT_SUCCESS);
            }
            else
            {
                isSucced = (IPPAdapter.Buy(ownerHandle, item_id, null) == IPP_Result.IPP_RESULT_SUCCESS);
            }

            return isSucced;
        }

        /// <summary>
        /// Returns the ids of the direct child categories of node_id. Gives null for a null id or a
        /// failed tree fetch, and an empty list when the id is not found or has no children.
        /// </summary>
        protected List<string> GetNodeIDs(String node_id)
        {
            if (null == node_id)
            {
                return null;
            }

            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            List<string> nodeIDSet = new List<string>();

            if(null == nodeIDSet)
            {
                return null;
            }

            bool BRet = GetChildrenNodeIDByID(tree, node_id, false, ref nodeIDSet);

            return nodeIDSet;
        }

        /// <summary>
        /// item_id is matched against category node ids, not item ids. The result holds every item
        /// in that category and its subtree, keyed by item id, and is empty when no category below
        /// the root matches.
        /// </summary>
        protected SortedList<String, IPP_Item> GetItems(String item_id)
        {
            if (null == item_id)
            {
                return null;
            }

            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            SortedList<string, IPP_Item> itemSet = new SortedList<string, IPP_Item>();

            bool BRet = GetItemByID(tree, item_id, false, ref itemSet);

            return itemSet;
        }

        /// <summary>
        /// Returns the category whose direct children include a node with node's id; null when node
        /// is the root, is not in the tree, or the fetch fails.
        /// </summary>
        public IPP_CategoryNode GetItemParentNode(IPP_CategoryNode node)
        {
            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            return GetItemParentNode(tree, node);
        }

        /// <summary>
        /// Checks each child's id before descending into that child, so the first parent in
        /// depth-first order is returned.
        /// </summary>
        IPP_CategoryNode GetItemParentNode(IPP_CategoryNode tree, IPP_CategoryNode node)
        {
            for (int index = 0; index < tree.children.Count; index++)
            {
                if (tree.children[index].id == node.id)
                {
                    return tree;
                }

                IPP_CategoryNode parent = GetItemParentNode(tree.children[index], node);
                if (null != parent)
                {
                    return parent;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the category whose own item_list holds item_id, so an item is attributed to the
        /// node it sits in, not to that node's ancestors.
        /// </summary>
        public IPP_CategoryNode GetItemCategoryNode(String item_id)
        {
            if (null == item_id)
            {
                return null;
            }

            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            return GetItemCategoryNodeByID(tree, item_id);
        }

        IPP_CategoryNode GetItemCategoryNodeByID(IPP_CategoryNode tree, String item_id)
        {
            for (int index = 0; index < tree.item_list.Count; index++)
            {
                IPP_Item item = tree.item_list[index];
                if (item.id == item_id)
                {
                    return tree;
                }
            }

            for (int index = 0; index < tree.children.Count; index++)
            {
                IPP_CategoryNode category = GetItemCategoryNodeByID(tree.children[index], item_id);
                if (null != category)
                {
                    return category;
                }
            }

            return null;
        }

        /// <summary>
        /// Full-tree lookup by item id; null for a null id, a failed fetch or no match.
        /// </summary>
        protected IPP_Item GetItem(String item_id)
        {
            if (null == item_id)
            {
                return null;
            }

            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            IPP_Item item = GetItemByID(tree, item_id);

            return item;
        }

        /// <summary>
        /// May return the root itself, because GetCategoryNodeByID compares the root's id too.
        /// </summary>
        protected IPP_CategoryNode GetCategoryNode(String categoryNode_id)
        {
            if ( null == categoryNode_id)
            {
                return null;
            }

            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            IPP_CategoryNode category = GetCategoryNodeByID(tree, categoryNode_id);

            return category;
        }

        /// <summary>
        /// First item, in depth-first order, whose metadata holds the same key and value as data;
        /// null on a failed fetch or no match.
        /// </summary>
        protected IPP_Item GetItem(IPP_Metadata data)
        {
            IPP_CategoryNode tree = null;
            if (GetItems(null, out tree) != IPP_Result.IPP_RESULT_SUCCESS)
            {
                return null;
            }

            IPP_Item item = GetItemByMetadata(tree, data);

            return item;
        }

        /// <summary>
        /// Linear scan that returns the first value stored under metadataKey. Returns null when the
        /// item, key or entry is missing, and also when the stored value is null, so null does not
        /// prove the key is absent.
        /// </summary>
        protected String GetMetadataValue(IPP_Item item, String metadataKey)
        {
            if (null == item || null == metadataKey)
            {
                return null;
            }

            for (int index = 0; index < item.metadata_list.Count; index++)
            {
                if (metadataKey == item.metadata_list[index].key)
                {
                    return item.metadata_list[index].value;
                }
            }

            return null;

        }

        /// <summary>
        /// Same scan over a category's own metadata only; parent categories are not consulted.
        /// </summary>
        protected String GetCategoryMetadataValue(IPP_CategoryNode node, String metadataKey)
        {
            if (null == node || null == metadataKey)
            {
                return null;
            }

            for (int index = 0; index < node.metadata_list.Count; index++)
            {
                if (metadataKey == node.metadata_list[index].key)
                {
                    return node.metadata_list[index].value;
                }
            }

            return null;
        }

        /// <summary>
        /// Skips the adapter and returns false when the name is null or empty; otherwise true only
        /// on IPP_RESULT_SUCCESS.
        /// </summary>
        protected bool TrackUserAction(string trackingItemName, IPP_UserActionType actionType, string extraInfo)
        {
            if (true == string.IsNullOrEmpty(trackingItemName))
            {
                return false;
            }

            IPP_Result ippResult = IPPAdapter.TrackUserAction(trackingItemName, actionType, extraInfo);

            return ippResult == IPP_Result.IPP_RESULT_SUCCESS;
        }
    }

    
}
