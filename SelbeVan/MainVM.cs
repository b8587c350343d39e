using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using RSG.Editor;
using RSG.Editor.Controls;

namespace SelbeVan
{
    /// <summary>
    /// View model behind MainWindow. It holds the selected project's folders, the loaded cache
    /// hierarchy and the search state, and builds the tree of matches.
    /// </summary>
    public class MainVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The actuall Application version displayed in the titlebar
        /// </summary>
        private String _WindowTitle; public String WindowTitle { get { return this._WindowTitle; } set { this.SetProperty(ref this._WindowTitle, value); } }
        /// <summary>
        /// The Name of the project defined in the SceneXMLSearch.Config file
        /// </summary>
        public String ProjectName { get; set; }
        /// <summary>
        /// The folder of the scene xml cache
        /// </summary>
        public String CacheFolder { get; set; }
        /// <summary>
        /// The data folder where all scene xmls are stored
        /// </summary>
        public String DataFolder { get; set; }
        /// <summary>
        /// The source folder where all scene xmls are peviously exported from
        /// </summary>
        public String SourceFolder { get; set; }
        /// <summary>
        /// Has a project been set
        /// </summary>
        private Boolean _IsProjectSet; public Boolean IsProjectSet { get { return this._IsProjectSet; } set { this.SetProperty(ref this._IsProjectSet, value); } }
        /// <summary>
        /// All the scene xml files heiarchy
        /// </summary>
        public XDocument Hierarchy { get; set; }
        /// <summary>
        /// The items that can be searched for
        /// </summary>
        public ObservableCollection<String> ComboBoxItems { get; set; }
        /// <summary>
        /// The datasource of the autocompleateBox object based on the current item selected in the combobox
        /// </summary>
        private List<String> _AutoCompleateSource; public List<String> AutoCompleateSource { get { return this._AutoCompleateSource; } set { this.SetProperty(ref this._AutoCompleateSource, value); } }
        /// <summary>
        /// The projectMenu items
        /// </summary>
        public ObservableCollection<ProjectMenuItem> ProjectMenu { get; set; }
        /// <summary>
        /// General status text
        /// </summary>
        private String _StatusText; public String StatusText { get { return this._StatusText; } set { this.SetProperty(ref this._StatusText, value); } }
        /// <summary>
        /// The project menus text
        /// </summary>
        private String _StatusProject; public String StatusProject { get { return this._StatusProject; } set { this.SetProperty(ref this._StatusProject, value); } }
        /// <summary>
        /// The treemanager object that controls what the treeview will display
        /// </summary>
        public TreeviewManager TreeMan { get; set; }
        /// <summary>
        /// Holds indexes into a list of items.
        /// </summary>
        public List<int> MatchingIdxs { get; set; }
        /// <summary>
        /// The tab selected index
        /// </summary>
        private int _TabSelectedIndex; public int TabSelectedIndex { get { return this._TabSelectedIndex; } set { this.SetProperty(ref this._TabSelectedIndex, value); } }
        /// <summary>
        /// The data printed in the textbox
        /// </summary>
        private String _TextPrintOut; public String TextPrintOut { get { return this._TextPrintOut; } set { this.SetProperty(ref this._TextPrintOut, value); } }
        /// <summary>
        /// the reports the date cached
        /// </summary>
        private String _StatusCacheDate; public String StatusCacheDate { get { return this._StatusCacheDate; } set { this.SetProperty(ref this._StatusCacheDate, value); } }
        /// <summary>
        /// The total amount of matching items
        /// </summary>
        private int MatchCount { get; set; }

        /// <summary>
        /// LoadConfig runs here, so the Project menu is filled before the window binds to it. No
        /// project is selected yet, so IsProjectSet stays false and the search bar and Cache menu
        /// stay disabled.
        /// </summary>
        public MainVM()
        {
            this.WindowTitle = "Ardent SceneXML Search - v2.1";
            // The order of these names matters. ComboBoxSelectionIdx and the TypeIdx saved in
            // search history are indexes into this list. A name must also be one that
            // IndexedItems.GetListFromListName and GetNodeTypeFromName accept.
            this.ComboBoxItems = new ObservableCollection<string>{"SceneXML","Container","Milo","MiloRoom","RsRef","Particle", "IPLGroup"};
            this.ProjectMenu = new ObservableCollection<ProjectMenuItem>();

            this.TreeMan = new TreeviewManager();
            // TreeMan must exist before LoadConfig runs, because project clicks later use it
            // through Search.
            this.LoadConfig();

            this.StatusText = "Ready.";
            this.StatusProject = "Project: NONE";
            this.StatusCacheDate = "Cached: NONE";
        }

        /// <summary>
        /// Loads all needed XML files
        /// </summary>
        public void LoadXMLs()
        {
            // The folder paths are joined by plain string concatenation, so CacheFolder must end
            // with a path separator. For example, "C:\cache\" gives "C:\cache\Hierarchy.xml".
            if (File.Exists(this.CacheFolder + "Hierarchy.xml"))
                this.Hierarchy = XDocument.Load(this.CacheFolder + "Hierarchy.xml");
            else
                this.Hierarchy = new XDocument();

            // Each list is replaced in full on every load. A reload therefore drops the previous
            // project's items.
            IndexedItems.SceneXMLs = IndexedItems.XML_To_List(this.CacheFolder + "SceneXmls.xml");
            IndexedItems.Containers = IndexedItems.XML_To_List(this.CacheFolder + "Containers.xml");
            IndexedItems.RsRefs = IndexedItems.XML_To_List(this.CacheFolder + "RsRefs.xml");
            IndexedItems.Meshs = IndexedItems.XML_To_List(this.CacheFolder + "Meshs.xml");
            IndexedItems.Milos = IndexedItems.XML_To_List(this.CacheFolder + "Milos.xml");
            IndexedItems.MiloRooms = IndexedItems.XML_To_List(this.CacheFolder + "MiloRooms.xml");
            IndexedItems.Particles = IndexedItems.XML_To_List(this.CacheFolder + "Particles.xml");
            IndexedItems.IPLGroups = IndexedItems.XML_To_List(this.CacheFolder + "IPLGroups.xml");

            // This is refreshed last so the autocomplete list reads the lists that were just
            // loaded.
            this.setAutoCompleateList();
        }

        /// <summary>
        /// Recursive function that deals with the config file
        /// </summary>
        /// <param name="xe_input"></param>
        /// <returns></returns>
        private ProjectMenuItem loopMenuChildren(XElement xe_input)
        {
            // A "Project" element becomes a clickable leaf. Any other element is a submenu and
            // must carry a "name" attribute, and its child elements are read recursively.
            if (xe_input.Name == "Project")
            {
                ProjectMenuItem newItem = new ProjectMenuItem();
                // "name", "Cache" and "Data" are required. A missing one throws here. "Source" is
                // optional.
                newItem.Header = xe_input.Attribute("name").Value;
                newItem.Click += mi_project_click;
                newItem.Cache = xe_input.Element("Cache").Value;
                newItem.Data = xe_input.Element("Data").Value;
                if(xe_input.Element("Source") != null)
                    newItem.Source = xe_input.Element("Source").Value;
                return newItem;
            }
            else
            {
                // A submenu with no child elements still gets a header, but it has no items.
                ProjectMenuItem newItem = new ProjectMenuItem();
                newItem.Header = xe_input.Attribute("name").Value;
                foreach (XElement xe_child in xe_input.Elements())
                {
                    newItem.Items.Add(this.loopMenuChildren(xe_child));
                }
                return newItem;
            }
        }

        /// <summary>
        /// Checks if the xml cache is available
        /// </summary>
        /// <returns></returns>
        private bool IsXmlValid()
        {
            // Only generate the cache if the Hierarchy file doesnt exist
            String hierarchyFile = this.CacheFolder + "Hierarchy.xml";
            // The hierarchy file is synced first because its presence alone decides whether the
            // cache counts as existing. The other files are only synced when it is present.
            P4.SyncFile(hierarchyFile);
            if (File.Exists(hierarchyFile))
            {
                P4.SyncFile(this.CacheFolder + "SceneXmls.xml");
                P4.SyncFile(this.CacheFolder + "Containers.xml");
                P4.SyncFile(this.CacheFolder + "RsRefs.xml");
                P4.SyncFile(this.CacheFolder + "Meshs.xml");
                P4.SyncFile(this.CacheFolder + "Milos.xml");
                P4.SyncFile(this.CacheFolder + "MiloRooms.xml");
                P4.SyncFile(this.CacheFolder + "Particles.xml");
                P4.SyncFile(this.CacheFolder + "IPLGroups.xml");
                return true;
            }
            // When the user answers Yes, this waits for the generator to exit, so the caller loads
            // the cache it wrote. The cache counts as existing only if the Hierarchy file is there.
            MessageBoxResult r = RsMessageBox.Show("Theres no cache for the project : \"" + this.ProjectName + "\".\nWould you like to generate it? (This could take up to 15mins)", "SceneXML Search", MessageBoxButton.YesNo);
            if (r.Equals(MessageBoxResult.Yes))
            {
                using (Process p = this.MakeCache())
                    p.WaitForExit();
                return File.Exists(hierarchyFile);
            }
            return false;
        }

        /// <summary>
        /// Changes the autocompleateBox datasources to match the itemlist for the combobox selected type
        /// </summary>
        public void setAutoCompleateList()
        {
            // This indexes ComboBoxItems with the current selection, so the index must be in the
            // range 0 to Count-1.
            this.AutoCompleateSource = IndexedItems.GetListFromListName(this.ComboBoxItems[this.ComboBoxSelectionIdx]);
        }

        /// <summary>
        /// Called from a projectMenuItem.  Sets the CacheFolder and the ProjectName and loads all the cache files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mi_project_click(Object sender, RoutedEventArgs e)
        {
            // Every folder is overwritten from the clicked item before validation. A project with
            // no Source element therefore sets SourceFolder to null.
            ProjectMenuItem pmi = (sender as ProjectMenuItem);
            String[] previous = { this.ProjectName, this.CacheFolder, this.DataFolder, this.SourceFolder };
            this.ProjectName = pmi.Header.ToString();
            this.CacheFolder = pmi.Cache;
            this.DataFolder = pmi.Data;
            this.SourceFolder = pmi.Source;

            // The project is only marked as set after its cache has been loaded. If the user
            // declines to generate a cache, the previous IsProjectSet and status values stay as
            // they were.
            if (this.IsXmlValid())
            {
                this.LoadXMLs();
                this.IsProjectSet = true;
                this.StatusProject = "Project: " + this.ProjectName;
                this.GetCacheDate();
            }
            else
            {
                // The tree still loaded is the previous project's, so its folders are put back.
                this.ProjectName = previous[0];
                this.CacheFolder = previous[1];
                this.DataFolder = previous[2];
                this.SourceFolder = previous[3];
            }
        }

        /// <summary>
        /// Gets the cached date from the hierarchy xml and sets the StatusText
        /// </summary>
        private void GetCacheDate()
        {
            // The file is loaded again here, separately from Hierarchy. If the root has no "date"
            // attribute, the status shows unknown.
            XDocument xd = XDocument.Load(this.CacheFolder + "Hierarchy.xml");
            if (xd.Root.Attribute("date") != null)
            {
                String cacheAt = xd.Root.Attribute("date").Value;  //Example: 2012 01 09 12 56
                // The date must match "yyyy MM dd HH mm" exactly, or ParseExact throws.
                DateTime lastCache = DateTime.ParseExact(cacheAt, "yyyy MM dd HH mm", System.Globalization.CultureInfo.InvariantCulture);
                TimeSpan time = DateTime.Now - lastCache;
                // The age is truncated to whole units. For example, 5h40m shows "5 Hours Ago" and
                // 1d23h shows "1 Days Ago".
                if (time.Days == 0)
                    this.StatusCacheDate = "Cached: " + time.Hours + " Hours Ago";
                else
                    this.StatusCacheDate = "Cached: " + time.Days + " Days Ago";
            }
            else
                this.StatusCacheDate = "Cached: ??? Days Ago";
        }

        /// <summary>
        /// Loads the .config file into the application
        /// </summary>
        /// <returns></returns>
        private bool LoadConfig()
        {
            // The config file is read from the executable's folder. If it is missing, the Project
            // menu stays empty.
            String filepath = AppDomain.CurrentDomain.BaseDirectory + "SceneXMLSearch.config";
            if (File.Exists(filepath))
            {
                XDocument xd = XDocument.Load(filepath);
                // Each direct child of <Projects> becomes one top-level menu entry.
                foreach (XElement xe in xd.Root.Element("Projects").Elements())
                {
                    this.ProjectMenu.Add(loopMenuChildren(xe));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Launches the cache generator .exe to generate the cache, and returns its process (null
        /// when no project is set)
        /// </summary>
        internal Process MakeCache()
        {
            if (this.ProjectName != null)
            {
                Process p = new Process();
                p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "SceneXmlCache.exe";
                // Spaces in the project name become underscores so it passes as a single argument.
                // For example, "Big Map" becomes "Big_Map". The folders are quoted.
                p.StartInfo.Arguments = QuoteFolder(this.DataFolder) + " " + QuoteFolder(this.CacheFolder) + " " + this.ProjectName.Replace(" ", "_");
                // UseShellExecute must be false to launch the executable directly with these
                // arguments.
                p.StartInfo.UseShellExecute = false;
                p.Start();
                return p;
            }
            return null;
        }

        /// <summary>
        /// Quotes a folder as one argument. A trailing backslash is doubled so that it does not
        /// escape the closing quote: C:\my cache\ becomes "C:\my cache\\".
        /// </summary>
        private static String QuoteFolder(String folder)
        {
            return "\"" + folder + (folder.EndsWith("\\") ? "\\" : "") + "\"";
        }

        /// <summary>
        /// Launches explorer.exe and selects the file if it exists, will try to p4 sync if needed.  File needs to be full path
        /// </summary>
        /// <param name="file"></param>
        private bool ExploreSelectFile(String file)
        {
            // The sync is only attempted when the file is missing locally, which avoids a sync for
            // files already present.
            if (File.Exists(file))
                Process.Start("explorer.exe", "/select, \"" + file + "\"");
            else
            {
                P4.SyncFile(file);
                if (File.Exists(file))
                    Process.Start("explorer.exe", "/select, \"" + file + "\"");
            }

            // The result reports whether the file exists after any sync, so callers can try the
            // next candidate.
            return File.Exists(file);
        }

        /// <summary>
        /// Launches Explorer to display the Source folder (if set)
        /// </summary>
        internal void ShowSourceFolder()
        {
            String file = this.TreeMan.SceneXmlFromSelectedItem();
            if (file != null)
            {
                // The .max file is tried first, then .maxc, and finally the containing folder
                // without a selection.
                if (this.ExploreSelectFile(this.SourceFolder + file.Replace(".xml", ".max")))
                    return;
                if (this.ExploreSelectFile(this.SourceFolder + file.Replace(".xml", ".maxc")))
                    return;
                // Only the folder is opened at this point. The source file itself was not found.
                String folder = Path.GetDirectoryName(this.SourceFolder + file);
                if (Directory.Exists(folder))
                    Process.Start(folder);
            }
        }

        /// <summary>
        /// Launchs explorer to display the currently selected items data folder
        /// </summary>
        internal void ShowDataFolder()
        {
            String file = this.TreeMan.SceneXmlFromSelectedItem();
            if (file != null)
                this.ExploreSelectFile(this.DataFolder + file);
        }

        /// <summary>
        /// Searches for whatever is selected in the treeview
        /// </summary>
        internal void SearchSelectedItem()
        {
            if (this.TreeMan.SelectedItem == null)
                return;
            this.SearchText = this.TreeMan.SelectedItem.Name;
            // A tree type with no matching search type falls back to RsRef. For example, an
            // Instance or Mesh node searches as RsRef.
            int idx = this.ComboBoxItems.IndexOf(this.TreeMan.SelectedItem.Type.ToString());
            if(idx == -1)
                idx = this.ComboBoxItems.IndexOf("RsRef");
            this.ComboBoxSelectionIdx = idx;
            // The search is forced to an exact match, because the text is a full node name taken
            // from the tree.
            this.IsExactMatch = true;
            this.Search();
        }

        public int ComboBoxSelectionIdx { get { return this._ComboBoxSelectionIdx; } set { this.SetProperty(ref this._ComboBoxSelectionIdx, value); } }
        private int _ComboBoxSelectionIdx;
        public String SearchText { get { return this._SearchText; } set { this.SetProperty(ref this._SearchText, value); } }
        private String _SearchText;
        public Boolean IsExactMatch { get { return this._IsExactMatch; } set { this.SetProperty(ref this._IsExactMatch, value); } }
        private Boolean _IsExactMatch; 
        
        /// <summary>
        /// Searches the hierarchy for items matching the search text and selected type
        /// </summary>
        internal void Search()
        {
            // An empty search needs confirmation, because it shows every item.
            Boolean allClear = true;
            if (this.SearchText == null)
                this.SearchText = "";

            // A null search text is normalised to "" first, so both cases ask for confirmation.
            if (this.SearchText == "")
            {
                MessageBoxResult result = RsMessageBox.Show("Are you sure you want to show all?", "SceneXML Search", MessageBoxButton.YesNo);
                allClear = result.Equals(MessageBoxResult.Yes);
            }
            if (allClear)
            {
                this.MatchCount = 0;
                this.TreeMan.Clear();
                // The tree is rebuilt from scratch each time. The root comes from the loaded
                // hierarchy, so Hierarchy must have a Root element.
                this.TreeMan.MakeRoot(Hierarchy.Root);
                // IndexedItems.Search must run before the tree walk, because IsItemMatch reads the
                // result of this search.
                nodeTypes type = IndexedItems.GetNodeTypeFromName(this.ComboBoxItems[this.ComboBoxSelectionIdx]);
                IndexedItems.Search(this.SearchText, type, this.IsExactMatch);

                this.GetTreeNodesFromItemChildren(this.Hierarchy.Root).ForEach(x => this.TreeMan.GetRoot().AddChild(x));
                // Only searches the user has confirmed are recorded, together with the current
                // type index.
                SearchHistory.AddNew(this.SearchText, this.IsExactMatch, this.ComboBoxSelectionIdx);

                // This must run after the main tree is built, because it looks for Mesh nodes
                // already in the tree.
                if (type == nodeTypes.Particle)
                    this.ParticleReplaceRsRef();

                this.StatusText = this.MatchCount.ToString() + " Matchs Found.";
                this.TreeviewToText();
            }
        }

        /// <summary>
        /// Will convert a tree to an unformated text to put int the output text box
        /// </summary>
        internal void TreeviewToText()
        {
            if (this.TreeMan.HasNodes())
            {
                this.TextPrintOut = this.TreeMan.NodeToString(this.TreeMan.GetRoot(), 0, true);
            }
        }

        /// <summary>
        /// Searches through all RsRef items and for every Mesh in the tree replaces it with the RsRefs instances (only used when type = particle)
        /// </summary>
        private void ParticleReplaceRsRef()
        {
            // For each Mesh, IndexedItems.Search is run again. This replaces the particle search
            // state for the rest of the call.
            List<SceneXmlTreeNode> mesh = this.TreeMan.GetTreeNodesFromType(nodeTypes.Mesh, this.TreeMan.GetRoot());
            for (int i = 0; i < mesh.Count; i++)
            {
                
                // The same name is searched exactly as an RsRef, so the tree walk below matches
                // only that reference.
                IndexedItems.Search(mesh[i].Name, nodeTypes.RsRef, true);

                List<SceneXmlTreeNode> rsRefs = this.GetTreeNodesFromItemChildren(this.Hierarchy.Root);
                foreach (SceneXmlTreeNode node in rsRefs)
                {
                    // The mesh node must have at least one child, because Children[0] is read for
                    // every mesh.
                    this.TreeMan.InsertChildNodeByType(nodeTypes.RsRef, mesh[i].Children[0], node);
                }
                //adds all the RSRefs to the root
                rsRefs.ForEach(x => this.TreeMan.GetRoot().AddChild(x));
            }
        }

        /// <summary>
        /// Recursive function checking if any item in the xdcoument matches with the indexed item list
        /// </summary>
        /// <param name="xe_item"></param>
        /// <returns></returns>
        private List<SceneXmlTreeNode> GetTreeNodesFromItemChildren(XElement xe_item)
        {
            List<SceneXmlTreeNode> nodes = new List<SceneXmlTreeNode>();
            foreach (XElement xe_child in xe_item.Elements())
            {
                // Instance elements are never matched or descended into here. They are only added
                // beneath a matched RsRef or Particle node.
                String childName = xe_child.Name.ToString();
                if(childName == "Instance")
                    continue;

                // Every element other than Instance must have an integer "id" attribute, or this
                // throws.
                int id = int.Parse(xe_child.Attribute("id").Value);
                if (IndexedItems.IsItemMatch(childName, id))
                {
                    SceneXmlTreeNode newNode = this.TreeMan.NodeFromXElement(xe_child);
                    nodes.Add(newNode);
                    this.MatchCount++;
                    // A match's descendants are not searched further. Only its Instance children
                    // are added, and only for RsRef or Particle searches.
                    if (this.ComboBoxItems[this.ComboBoxSelectionIdx] == "RsRef" || this.ComboBoxItems[this.ComboBoxSelectionIdx] == "Particle")
                    {
                        xe_child.Elements("Instance").ToList().ForEach(x => newNode.Children.Add(this.TreeMan.AddInstance(x)));
                        // A match counts as its instance total instead of as 1. For example, 3
                        // instances give 1 + 2 = 3. A match with no instances nets to 0.
                        this.MatchCount += newNode.Children.Count - 1;
                    }
                }
                else
                {
                    // A non-matching element is kept only as an expanded parent of matches below
                    // it, so empty branches are pruned.
                    List<SceneXmlTreeNode> subNodes = this.GetTreeNodesFromItemChildren(xe_child);
                    if (subNodes.Count > 0)
                    {
                        SceneXmlTreeNode newNode = this.TreeMan.NodeFromXElement(xe_child);
                        newNode.IsExpanded = true;
                        subNodes.ForEach(x => newNode.Children.Add(x));
                        nodes.Add(newNode);
                    }

                }
            }

            return nodes;
        }
    }
}
