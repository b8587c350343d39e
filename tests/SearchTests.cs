/*
 * Exercises searching over the name lists loaded from the generated cache, and how the search
 * history hands back an entry and trims the newer ones. Each search test calls SceneCache.Load
 * first, so the static lists are filled whatever test ran before.
 */
using System.Collections.Generic;
using Xunit;

// IndexedItems and SearchHistory are static, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelbeVan.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchTrimsAndLowersTheTextAndMatchesByContainsOrExact()
        {
            SceneCache.Load();

            // After trimming and lowering, "prop_" is contained in both prop_barrel (0) and
            // prop_crate (1).
            IndexedItems.Search("  PROP_ ", nodeTypes.RsRef, false);
            Assert.Equal(new[] { 0, 1 }, IndexedItems.RsRefIdxs);

            // Exact mode compares the whole trimmed, lowered text, so " Prop_Crate" matches only
            // id 1, and "prop_" matches nothing.
            IndexedItems.Search(" Prop_Crate", nodeTypes.RsRef, true);
            Assert.Equal(new[] { 1 }, IndexedItems.RsRefIdxs);

            IndexedItems.Search("prop_", nodeTypes.RsRef, true);
            Assert.Empty(IndexedItems.RsRefIdxs);
        }

        [Fact]
        public void RsRefSearchAlsoFillsMeshMatchesAndEmptiesEveryOtherResult()
        {
            SceneCache.Load();
            IndexedItems.Search("town", nodeTypes.Container, false);
            Assert.True(IndexedItems.IsItemMatch("Container", 0));

            // No reference name contains "rock", yet the mesh rock_mesh (id 0) matches, and the
            // container match from the previous search is gone.
            IndexedItems.Search("rock", nodeTypes.RsRef, false);
            Assert.Empty(IndexedItems.RsRefIdxs);
            Assert.True(IndexedItems.IsItemMatch("Mesh", 0));
            Assert.False(IndexedItems.IsItemMatch("Container", 0));
            Assert.False(IndexedItems.IsItemMatch("Mesh", 1));
            Assert.False(IndexedItems.IsItemMatch("Instance", 0));
        }

        [Fact]
        public void MissingListFileGivesAnEmptyList()
        {
            Assert.Empty(IndexedItems.XML_To_List(SceneCache.Root + "/missing.xml"));
        }

        [Fact]
        public void HistoryEntryIsTakenWithEveryNewerOneAndAnIndexPastTheEndKeepsTheList()
        {
            SearchHistory.History = new List<SearchHistoryItem>();
            // Entries are appended oldest first, so index 1 is "middle".
            SearchHistory.AddNew("oldest", false, 0);
            SearchHistory.AddNew("middle", true, 4);
            SearchHistory.AddNew("newest", false, 1);

            // Taking index 1 returns that entry and drops it together with every newer one,
            // leaving only "oldest".
            SearchHistoryItem item = SearchHistory.GetHistoryAt(1);
            Assert.Equal("middle", item.SearchText);
            Assert.True(item.IsExact);
            Assert.Equal(4, item.TypeIdx);
            Assert.Equal(new[] { "oldest" }, SearchHistory.History.ConvertAll(x => x.SearchText));

            // Index 1 is now past the end: null comes back and the list is left as it is.
            Assert.Null(SearchHistory.GetHistoryAt(1));
            Assert.Single(SearchHistory.History);
        }
    }
}
