using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// Result of a search with listing of resulting FileItem and FolderItem
    /// </summary>
    public class SearchResults
    {
        private int searchCount;
        private SearchItem[] items;

        internal SearchResults(AccountLogin accountLogin, string pathRoot, System.Xml.XmlNode node)
        {
            // SearchCount is read as its own element and is never checked against the number of
            // Item nodes, so it may differ from Items.Length.
            searchCount = int.Parse(node.SelectSingleNode("SearchCount").InnerText);

            List<SearchItem> searchItemList = new List<SearchItem>();

            // Only direct Item children are read; with none, Items is an empty array rather than
            // null.
            XmlNodeList itemNodes = node.SelectNodes("Item");

            foreach(XmlNode itemNode in itemNodes)
            {
                searchItemList.Add(new SearchItem(accountLogin, pathRoot, itemNode));
            }

            items = searchItemList.ToArray();
        }

        /// <summary>
        /// Builds the same result from a SOAP reply, so both constructors must stay in step.
        /// </summary>
        internal SearchResults(AccountLogin accountLogin, string pathRoot, GartaZo.WSIMFS.SearchResults searchResults)
        {
            searchCount = searchResults.SearchCount;

            List<SearchItem> searchItemList = new List<SearchItem>();            

            // A null Item array from the SOAP reply leaves Items as an empty array.
            if (searchResults.Item != null)
            {
                foreach (GartaZo.WSIMFS.SearchItem item in searchResults.Item)
                {
                    searchItemList.Add(new SearchItem(accountLogin, pathRoot, item));
                }
            }

            items = searchItemList.ToArray();
        }

        /// <summary>
        /// Number of items in the search results
        /// </summary>
        public int SearchCount
        {
            get { return searchCount; }
        }

        /// <summary>
        /// Search result items
        /// </summary>
        public SearchItem[] Items
        {
            get { return items; }
        }
    }
}
