/*
 * Builds and edits the tree shown for a scene hierarchy, with one node object per XML element. The
 * manager keeps a bindable collection of roots that normally holds one root, created by MakeRoot
 * or installed by SetRoot. ShowSelectedNodesChildren creates children on demand from the selected
 * node's XML element. Elements carry only an id that indexes the IndexedItems name store for their
 * kind, so those stores must be loaded before nodes are built. Instance elements have no id and
 * are named by their coordinates instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Editor;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using RSG.Editor.Controls.Commands;


namespace SelbeVan
{
    #region Tree Node
    /// <summary>
    /// One tree row. Name, IsExpanded and IsSelected raise change notifications through SetProperty
    /// so bindings update, while changes to the other properties are not announced.
    /// </summary>
    public class SceneXmlTreeNode : NotifyPropertyChangedBase
    {
        private String _Name;
        public String Name { get { return _Name; } set { SetProperty(ref _Name, value); } }
        public int ID { get; set; }
        public String Tag { get; set; }
        public nodeTypes Type { get; set; }
        public SceneXmlTreeNode Parent { get; set; }
        public ObservableCollection<SceneXmlTreeNode> Children { get; set; }

        private Boolean _IsExpanded;
        public Boolean IsExpanded
        {
            get { return _IsExpanded; }
            set { SetProperty(ref _IsExpanded, value); }
        }

        private Boolean _IsSelected;
        public Boolean IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        /// <summary>
        /// The XML element this node was made from. Children are read from it, and
        /// SceneXmlFromSelectedItem walks upward from it.
        /// </summary>
        public XElement xElem { get; set; }

        public RsContextMenu ContextMenu { get; set; }

        public SceneXmlTreeNode(String name, nodeTypes t, int id, XElement xe_input)
        {
            Children = new ObservableCollection<SceneXmlTreeNode>();
            xElem = xe_input;
            Name = name;
            Type = t;
            ID = id;
            // Combines kind and id; for example RsRef with id 12 gives "RsRef_12". Only this
            // constructor sets it.
            Tag = t.ToString() + "_" + id.ToString();
        }



        /// <summary>
        /// Leaves Name, Tag, xElem and Parent unset and only creates the empty child collection.
        /// </summary>
        public SceneXmlTreeNode()
        {
            Children = new ObservableCollection<SceneXmlTreeNode>();
        }

        /// <summary>
        /// Sets Parent as well as adding the child. Nodes added straight to Children elsewhere in
        /// this file keep a null Parent.
        /// </summary>
        public void AddChild(SceneXmlTreeNode Child)
        {
            Children.Add(Child);
            Child.Parent = this;
        }

        /// <summary>
        /// Copies name, kind, id and element into a new node with a recomputed Tag. Children,
        /// parent and selection state are not carried over, and the element is shared rather than
        /// copied.
        /// </summary>
        public SceneXmlTreeNode Clone()
        {
            return new SceneXmlTreeNode(Name, Type, ID, xElem);
        }
    }
    #endregion

    #region Treeview Manager
    public class TreeviewManager : NotifyPropertyChangedBase
    {
        public TreeviewManager()
        {
            Nodes = new ObservableCollection<SceneXmlTreeNode>();
        }
        public ObservableCollection<SceneXmlTreeNode> Nodes { get; set; }

        #region Helper functions
        /// <summary>
        /// Assigned from outside. The selection-based methods below do nothing when it is null.
        /// </summary>
        public SceneXmlTreeNode SelectedItem { get; set; }

        internal bool HasNodes()
        {
            return (Nodes.Count != 0);
        }

        internal void Clear()
        {
            Nodes.Clear();
        }

        /// <summary>
        /// Expects Nodes to be empty, because the new root is then found as Nodes[0]. The element
        /// needs a name attribute, and the root gets id 0 and starts expanded.
        /// </summary>
        internal void MakeRoot(XElement xe_input)
        {
            Nodes.Add(new SceneXmlTreeNode(xe_input.Attribute("name").Value, nodeTypes.Project, 0, xe_input));
            Nodes[0].IsExpanded = true;
        }

        /// <summary>
        /// Makes r the only root. The node keeps its own Parent and children, so an isolated
        /// subtree appears unchanged.
        /// </summary>
        internal void SetRoot(SceneXmlTreeNode r)
        {
            Clear();
            Nodes.Add(r);
        }

        /// <summary>
        /// Throws if Nodes is empty, so check HasNodes first.
        /// </summary>
        internal SceneXmlTreeNode GetRoot()
        {
            return Nodes[0];
        }

        internal void IsolateSelected()
        {
            if(SelectedItem != null)
                SetRoot(SelectedItem);
        }

        #endregion

        #region Node Creation
        /// <summary>
        /// Instance elements need x, y and z attributes; for example x=1.5 y=-2 z=10 gives the name
        /// "1.5 -2 10". Every instance node gets id 0 because no name lookup is done.
        /// </summary>
        internal SceneXmlTreeNode AddInstance(XElement xe_input)
        {
            // Set the Instance Name to x,y,z coords because instances have no name
            string x = xe_input.Attribute("x").Value;
            string y = xe_input.Attribute("y").Value;
            string z = xe_input.Attribute("z").Value;
            string name = x + " " + y + " " + z;
            return new SceneXmlTreeNode(name, nodeTypes.Instance, 0, xe_input);
        }

        internal SceneXmlTreeNode NodeFromXElement(XElement xe_input)
        {
            // The element name must match a nodeTypes member, ignoring case, or Enum.Parse throws.
            nodeTypes nt = (nodeTypes)Enum.Parse(typeof(nodeTypes), xe_input.Name.ToString(), true);
            int idx = int.Parse(xe_input.Attribute("id").Value);
            // The id is a position in the kind's name store, so an id past its end makes ElementAt
            // throw. Kinds without a store, such as Project, get an empty list and throw as well.
            String name = IndexedItems.GetListFromClassType(nt).ElementAt(idx);

            return new SceneXmlTreeNode(name, nt, idx, xe_input);
        }
        #endregion

        #region Tree Search Stuff
        /// <summary>
        /// Walks the subtree below parent depth-first and, under each node of matchType, inserts a
        /// copy of target between that node and its former children. A child is recursed into
        /// before it is changed, so the new copy is never visited or matched again. Only target's
        /// name, kind, id and element are copied, not its children.
        /// </summary>
        public void InsertChildNodeByType(nodeTypes matchType, SceneXmlTreeNode target, SceneXmlTreeNode parent)
        {
            foreach (SceneXmlTreeNode Child in parent.Children)
            {
                InsertChildNodeByType(matchType, target, Child);
                if (Child.Type == matchType)
                {
                    SceneXmlTreeNode newChild = new SceneXmlTreeNode(target.Name,target.Type,target.ID,target.xElem);
                    // ToList takes a snapshot of the children so they can be moved across while
                    // Child.Children is cleared.
                    Child.Children.ToList().ForEach(x => { newChild.Children.Add(x); });
                    Child.Children.Clear();
                    Child.Children.Add(newChild);
                }
            }
        }

        /// <summary>
        /// Collects every descendant of parent with the given kind, in pre-order, so a node comes
        /// before matches inside it. Parent itself is never included.
        /// </summary>
        public List<SceneXmlTreeNode> GetTreeNodesFromType(nodeTypes type, SceneXmlTreeNode parent)
        {
            List<SceneXmlTreeNode> NewNodes = new List<SceneXmlTreeNode>();

            foreach (SceneXmlTreeNode Child in parent.Children)
            {
                if (Child.Type == type)
                {
                    NewNodes.Add(Child);
                }
                foreach (SceneXmlTreeNode newNode in GetTreeNodesFromType(type, Child))
                {
                    NewNodes.Add(newNode);
                }
            }
            return NewNodes;
        }
        #endregion

        #region XML Stuff
        /// <summary>
        /// Rebuilds the selected node's children from the direct children of its XML element and
        /// drops any earlier children. RsRef and Particle nodes also receive their Instance child
        /// elements as children, and Instance elements become coordinate-named leaves. Every other
        /// kind becomes a node whose own children appear only after a later call with that node
        /// selected.
        /// </summary>
        internal void ShowSelectedNodesChildren()
        {
            if(SelectedItem != null)
            {
                SelectedItem.Children.Clear();
                foreach(XElement child in SelectedItem.xElem.Elements())
                {
                    nodeTypes newNodeType = (nodeTypes)Enum.Parse(typeof(nodeTypes), child.Name.ToString(), true);
                    if (newNodeType == nodeTypes.RsRef || newNodeType == nodeTypes.Particle || newNodeType == nodeTypes.Instance)
                    {
                        if (newNodeType == nodeTypes.RsRef || newNodeType == nodeTypes.Particle)
                        {
                            SceneXmlTreeNode newNode = NodeFromXElement(child);
                            SelectedItem.Children.Add(newNode);

                            child.Elements("Instance").ToList().ForEach(x => { newNode.Children.Add(AddInstance(x)); });
                        }
                        else
                        {
                            SelectedItem.Children.Add(AddInstance(child));
                        }
                    }
                    else
                    {
                        SelectedItem.Children.Add(NodeFromXElement(child));
                    }
                }
            }
        }

        /// <summary>
        /// Writes one "kind | name" line per node, indented by tabCount tabs, and when recursive
        /// adds each descendant one tab deeper. For example, a Project root with one RsRef child
        /// gives "Project | root\n\tRsRef | name\n".
        /// </summary>
        internal String NodeToString(SceneXmlTreeNode node, int tabCount, bool recursive)
        {
            string tabs = "";
            for(int i = 0; i < tabCount; i++)
            {
                tabs += "\t";
            }
            string output = tabs + node.Type.ToString() + " | " + node.Name + "\n";
            if (recursive)
            {
                tabCount++;
                foreach (SceneXmlTreeNode child in node.Children)
                {
                    output += NodeToString(child, tabCount, true);
                }
            }
            return output;
        }

        /// <summary>
        /// Return a string containing the Scene XML path of the selected tree node
        /// </summary>
        /// <returns></returns>
        internal string SceneXmlFromSelectedItem()
        {
            // Walks up from the selected element to the nearest SceneXML element, which may be the
            // element itself. If none is found, the topmost element is used, and it must carry an
            // id attribute. No selection, no element, or an id outside the SceneXMLs store gives
            // null.
            if(SelectedItem != null)
            {
                if (SelectedItem.xElem != null)
                {
                    XElement search = SelectedItem.xElem;
                    // The string converts to an XName with no namespace, so only the exact local
                    // name SceneXML matches, including case.
                    while(search.Name != "SceneXML")
                    {
                        if(search.Parent != null)
                        {
                            search = search.Parent;
                        }
                        else break;
                    }
                    int idx = int.Parse(search.Attribute("id").Value);
                    if(IndexedItems.SceneXMLs.Count > idx)
                    {
                        return IndexedItems.SceneXMLs[idx];
                    }
                }
            }
            return null;
        }
        #endregion
    }
    #endregion
}
