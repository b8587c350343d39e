using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RSG.Editor;
using RSG.Editor.Controls;
using RSG.Editor.Controls.Commands;

namespace SelbeVan
{
    public partial class MainWindow : RsWindow
    {
        /// <summary>
        /// This is created before InitializeComponent so the XAML handlers can reach it as soon as
        /// they fire.
        /// </summary>
        public MainVM vm; 
        public MainWindow()
        {
            this.vm = new MainVM();
            InitializeComponent();
            // The DataContext is set after InitializeComponent, so the bindings pick up the view
            // model that LoadConfig has already filled.
            this.DataContext = this.vm;
        }

        /// -V-V-V-V-V-V-V-V-V-V- User Interface Methods -V-V-V-V-V-V-V-V-V-V-

        /// <summary>
        /// Makes creating menu -Items easier
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private RsMenuItem makeMenuItem(String name)
        {
            RsMenuItem m = new RsMenuItem();
            m.Header = name;
            return m;
        }

        /// <summary>
        /// Changes the autocompleateBox datasource to match the chosen item type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbx_searchType_changed(object sender, SelectionChangedEventArgs e)
        {
            this.vm.setAutoCompleateList();
        }

        /// <summary>
        /// Runs search fuction when the enter key is pressed on the AutoCompleateBox object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void acb_Search_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.vm.Search();
        }

        /// <summary>
        /// Sets the treeviewItem to isSelected = true (through an implicit style on the treeview)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvItem_mouseDown(object sender, MouseButtonEventArgs e)
        {
            // The item is selected on press so that the right-button-up handler sees the clicked
            // node as SelectedItem.
            TreeViewItem item = sender as TreeViewItem;
            if(item != null)
                item.IsSelected = true;
            // Marking the event handled stops it from bubbling to parent TreeViewItems, which
            // would otherwise select the outer nodes.
            e.Handled = true;
        }

        /// <summary>
        /// Displays the treeview's context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tv_mouseUp(object sender, MouseButtonEventArgs e)
        {
            // No menu is shown until a node has been selected.
            if (this.vm.TreeMan.SelectedItem == null)
                return;

            //Create the context menu
            RsContextMenu cm = new RsContextMenu();

            //Add items here
            if (this.vm.TreeMan.SelectedItem.Type == nodeTypes.Instance)
            {
                // Instance nodes only offer a warp. The node's Name is passed as the location
                // string.
                RsMenuItem m = this.makeMenuItem("Warp To This Location");
                m.Click += new RoutedEventHandler(mi_warp);
                // The name is captured in Tag now, so the warp still uses this node if the
                // selection changes before the click.
                m.Tag = this.vm.TreeMan.SelectedItem.Name;
                cm.Items.Add(m);
            }
            else
            {
                RsMenuItem m = this.makeMenuItem("Search For This Item");
                m.Click += new RoutedEventHandler(mi_SearchThis);
                cm.Items.Add(m);
                cm.Items.Add(new Separator());

                m = this.makeMenuItem("Isolate Selected");
                m.Click += new RoutedEventHandler(mi_isolateThis);
                cm.Items.Add(m);

                m = this.makeMenuItem("Show Children");
                m.Click += new RoutedEventHandler(mi_ShowThisChildren);
                cm.Items.Add(m);
                cm.Items.Add(new Separator());

                m = this.makeMenuItem("Show Source File (Max File)");
                m.Click += new RoutedEventHandler(mi_showSourceFolder);
                cm.Items.Add(m);

                m = this.makeMenuItem("Show Data File (Scene XML)");
                m.Click += new RoutedEventHandler(mi_ShowDataFolder);
                cm.Items.Add(m);
            }

            
            // The menu is built fresh on every right click and opened without a placement target.
            cm.IsOpen = true;//show the menu
        }

        /// <summary>
        /// Stores the newly selected tree node
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tv_selectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selection that is not a SceneXmlTreeNode becomes null, which disables the context
            // menu.
            this.vm.TreeMan.SelectedItem = (e.NewValue as SceneXmlTreeNode);
        }

        
        /// -V-V-V-V-V-V-V-V-V-V- Context Menu Related Methods -V-V-V-V-V-V-V-V-V-V-

        /// <summary>
        /// Warps to the menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_warp(object sender, RoutedEventArgs e)
        {
            // This assumes Tag was set to the instance name when the menu was built.
            RAG.Warp((sender as RsMenuItem).Tag.ToString());
        }


        /// <summary>
        /// Searches for the selected item type and name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_SearchThis(object sender, EventArgs e)
        {
            this.vm.SearchSelectedItem();
        }

        /// <summary>
        /// Isolates selected items in tree
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_isolateThis(object sender, RoutedEventArgs e)
        {
            this.vm.TreeMan.IsolateSelected();
        }

        /// <summary>
        /// Changes the treeview to show only the children of the selected nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_ShowThisChildren(object sender, RoutedEventArgs e)
        {
            this.vm.TreeMan.ShowSelectedNodesChildren();
        }

        /// <summary>
        /// Performs the search for the selected history item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_history_click(object sender, RoutedEventArgs e)
        {
            // Tag holds the entry's position in SearchHistory.History, as assigned when the menu
            // was built.
            this.HistorySet(int.Parse((sender as MenuItem).Tag.ToString()));
        }

        /// <summary>
        /// Calls the MakeCache function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_makeCache_click(object sender, RoutedEventArgs e)
        {
            this.vm.MakeCache();
        }

        /// <summary>
        ///  Reloads all the cache xml files already on disk
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_reloadCache_click(object sender, RoutedEventArgs e)
        {
            this.vm.LoadXMLs();
        }
        
        /// <summary>
        /// Launches the source folder for the selected item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_showSourceFolder(object sender, RoutedEventArgs e)
        {
            this.vm.ShowSourceFolder();
        }

        /// <summary>
        /// Launches the data folder for the selected item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_ShowDataFolder(object sender, RoutedEventArgs e)
        {
            this.vm.ShowDataFolder();
        }

        /// <summary>
        /// Opens the SceneXml Search Wiki Page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_wiki_click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://wiki.studio.example/wiki/index.php/SceneXmlSearch");
        }

        /// <summary>
        /// Creates the histories context menu if not empty
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_history_mouseDown(object sender, MouseButtonEventArgs e)
        {
            // An empty history shows nothing, and a left click does nothing.
            if (SearchHistory.History.Count == 0)
                return;

            // A left click reruns the entry at index 1 straight away. Other buttons open the full
            // list.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.HistorySet(1);
                return;
            }

            ContextMenu cm = new ContextMenu();
            int historyAmount = 0;
            foreach (SearchHistoryItem shi in SearchHistory.History)
            {
                // Underscores are doubled so WPF shows them as text and does not treat them as
                // access-key markers.
                MenuItem m = this.makeMenuItem(shi.SearchText.Replace("_", "__"));
                m.Click += new RoutedEventHandler(mi_history_click);
                // Tags count up from 0 in History order, matching the index that GetHistoryAt
                // receives.
                m.Tag = historyAmount++;
                cm.Items.Add(m);
            }
            cm.IsOpen = true;
        }

        /// <summary>
        /// Opens Explorer to show the cache folder if it exists
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_showCache_click(object sender, RoutedEventArgs e)
        {
            if(Directory.Exists(this.vm.CacheFolder))
                Process.Start(this.vm.CacheFolder);
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Sets all of the search data to get the same results as a previous search
        /// </summary>
        /// <param name="idx">the index used from the search history list</param>
        private void HistorySet(int idx)
        {
            // An index with no entry returns null, and then nothing happens.
            SearchHistoryItem shi = SearchHistory.GetHistoryAt(idx);
            if(shi != null)
            {
                this.vm.SearchText = shi.SearchText;
                this.vm.IsExactMatch = shi.IsExact;
                // This is restored as a raw index, so it only selects the same type while the
                // ComboBoxItems order is unchanged.
                this.vm.ComboBoxSelectionIdx = shi.TypeIdx;
                vm.Search();
            }
        }

        /// <summary>
        /// Checks is the tab has been selected and if so makes sure its status is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The text is regenerated on any tab change, so the Text tab reflects the current
            // tree. It keeps its old text when the tree has no nodes.
            this.vm.TreeviewToText();
        }
    }
}
