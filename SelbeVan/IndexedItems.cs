/*
 * Holds, for each kind of scene item, a list of names and a parallel list of match results, all
 * static and shared by the whole program. Name lists are filled from XML through XML_To_List. A
 * tree node's numeric id is the position of its name in the list for its kind. Search clears every
 * result list and then fills the lists for the chosen kind with the positions of matching names,
 * and IsItemMatch checks a position against those results by kind name. Kind lookups work either
 * by nodeTypes value or by name string, and for known kinds both return the shared lists
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace SelbeVan
{
    public static class IndexedItems
    {
        /// <summary>
        /// Name stores, one per kind. A name's position in its list is the id that tree nodes and
        /// XML id attributes use.
        /// </summary>
        public static List<String> SceneXMLs { get; set; }
        public static List<String> Containers { get; set; }
        public static List<String> RsRefs { get; set; }
        public static List<String> Meshs { get; set; }
        public static List<String> Milos { get; set; }
        public static List<String> MiloRooms { get; set; }
        public static List<String> Particles { get; set; }
        public static List<String> IPLGroups { get; set; }

        /// <summary>
        /// Match results: ascending positions into the name list of the same kind, as produced by
        /// IndexSearch. They are empty until Search runs and hold only the results of the last
        /// search.
        /// </summary>
        public static List<Int32> SceneXmlIdxs { get; set; }
        public static List<Int32> ContainerIdxs { get; set; }
        public static List<Int32> RsRefIdxs { get; set; }
        public static List<Int32> MeshIdxs { get; set; }
        public static List<Int32> MiloIdxs { get; set; }
        public static List<Int32> MiloRoomIdxs { get; set; }
        public static List<Int32> ParticleIdxs { get; set; }
        public static List<Int32> IPLGroupIdxs { get; set; }

        static IndexedItems()
        {
            SceneXMLs = new List<string>();
            Containers = new List<string>();
            RsRefs = new List<string>();
            Meshs = new List<string>();
            Milos = new List<string>();
            MiloRooms = new List<string>();
            Particles = new List<string>();
            IPLGroups = new List<string>();

            SceneXmlIdxs = new List<Int32>();
            ContainerIdxs = new List<Int32>();
            RsRefIdxs = new List<Int32>();
            MeshIdxs = new List<Int32>();
            MiloIdxs = new List<Int32>();
            MiloRoomIdxs = new List<Int32>();
            ParticleIdxs = new List<Int32>();
            IPLGroupIdxs = new List<Int32>();
        }

        /// <summary>
        /// Returns, in ascending order, the positions of entries whose lowercased text contains
        /// SearchText, or equals it when IsExactMatch is set. Only the entries are lowercased here,
        /// so SearchText must already be lowercase. For example, [Tree01, Rock, TreeB] with "tree"
        /// gives [0, 2] for a partial match and [] for an exact one. An empty SearchText matches
        /// every entry in partial mode.
        /// </summary>
        public static List<Int32> IndexSearch(List<String> ItemList, string SearchText, Boolean IsExactMatch)
        {
            if(IsExactMatch == false)
            {
                return ItemList.Select((value, index) => new { value, index })
                    .Where(a => a.value.ToLower().Contains(SearchText))
                    .Select(a => a.index).ToList();
            }
            else
            {
                return ItemList.Select((value, index) => new { value, index })
                    .Where(a => a.value.ToLower() == SearchText)
                    .Select(a => a.index).ToList();
            }
        }

        /// <summary>
        /// Runs one search for the given kind and leaves results only for that kind. Searching
        /// RsRef also fills the Mesh results. Project, Instance or any other unlisted kind leaves
        /// every result list empty.
        /// </summary>
        public static void Search(string SearchText, nodeTypes type, Boolean IsExactMatch)
        {
            // Clearing first removes results left from an earlier search of another kind. The
            // lists being searched are then replaced by new ones instead of refilled.
            ClearAll();
            // IndexSearch relies on this trim and lowercase step; for example "  Tree " becomes
            // "tree". A null SearchText throws here.
            SearchText = SearchText.Trim().ToLower();
            switch (type)
            {
                case nodeTypes.SceneXML:
                    SceneXmlIdxs = (IndexSearch(SceneXMLs, SearchText, IsExactMatch));
                    break;
                case nodeTypes.Container:
                    ContainerIdxs = (IndexSearch(Containers, SearchText, IsExactMatch));
                    break;
                case nodeTypes.RsRef:
                    RsRefIdxs = (IndexSearch(RsRefs, SearchText, IsExactMatch));
                    MeshIdxs = (IndexSearch(Meshs, SearchText, IsExactMatch));
                    break;
                case nodeTypes.Mesh:
                    MeshIdxs = (IndexSearch(Meshs, SearchText, IsExactMatch));
                    break;
                case nodeTypes.Milo:
                    MiloIdxs = (IndexSearch(Milos, SearchText, IsExactMatch));
                    break;
                case nodeTypes.MiloRoom:
                    MiloRoomIdxs = (IndexSearch(MiloRooms, SearchText, IsExactMatch));
                    break;
                case nodeTypes.Particle:
                    ParticleIdxs = (IndexSearch(Particles, SearchText, IsExactMatch));
                    break;
                case nodeTypes.IPLGroup:
                    IPLGroupIdxs = (IndexSearch(IPLGroups, SearchText, IsExactMatch));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks whether position id is among the latest results for the kind named by type, using
        /// a linear scan. An unknown kind name gets a new empty list, so the answer is false.
        /// </summary>
        public static Boolean IsItemMatch(String type, Int32 id)
        {
            List<Int32> ListToSearch = GetIndexListFromListName(type);
            int IdxInArr = ListToSearch.IndexOf(id);
            if (IdxInArr != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the result lists in place and leaves the name stores untouched.
        /// </summary>
        private static void ClearAll()
        {
            SceneXmlIdxs.Clear();
            ContainerIdxs.Clear();
            RsRefIdxs.Clear();
            MeshIdxs.Clear();
            MiloIdxs.Clear();
            MiloRoomIdxs.Clear();
            ParticleIdxs.Clear();
            IPLGroupIdxs.Clear();
        }

        /// <summary>
        /// Takes the name attribute of each child element of the document root, in file order, and
        /// that order fixes each name's position and so its id. A missing file gives an empty list,
        /// and an element without a name attribute throws.
        /// </summary>
        public static List<string> XML_To_List(String xmlFilePath)
        {
            List<String> NamesFromFile = new List<string>();

            if (File.Exists(xmlFilePath))
            {
                XDocument xmlDoc = XDocument.Load(xmlFilePath);
                foreach (XElement node in xmlDoc.Root.Elements())
                {
                    NamesFromFile.Add(node.Attribute("name").Value);
                }
            }
            return NamesFromFile;
        }

        /// <summary>
        /// Returns the shared store for a kind, so any change to the returned list affects every
        /// reader. Project, Instance and unlisted kinds get a new empty list on each call, and
        /// anything added to that list is lost.
        /// </summary>
        public static List<string> GetListFromClassType(nodeTypes classType)
        {
            switch (classType)
            {
                case nodeTypes.SceneXML:
                    return IndexedItems.SceneXMLs;
                case nodeTypes.Container:
                    return IndexedItems.Containers;
                case nodeTypes.RsRef:
                    return IndexedItems.RsRefs;
                case nodeTypes.Milo:
                    return IndexedItems.Milos;
                case nodeTypes.MiloRoom:
                    return IndexedItems.MiloRooms;
                case nodeTypes.IPLGroup:
                    return IndexedItems.IPLGroups;
                case nodeTypes.Particle:
                    return IndexedItems.Particles;
                case nodeTypes.Mesh:
                    return IndexedItems.Meshs;
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// The match is case-sensitive. "SceneXML" and any name not listed, such as "rsref" or a
        /// misspelled name, map to SceneXML.
        /// </summary>
        public static nodeTypes GetNodeTypeFromName(string name)
        {
            switch (name)
            {
                case "Container":
                    return nodeTypes.Container;
                case "RsRef":
                    return nodeTypes.RsRef;
                case "Milo":
                    return nodeTypes.Milo;
                case "MiloRoom":
                    return nodeTypes.MiloRoom;
                case "IPLGroup":
                    return nodeTypes.IPLGroup;
                case "Particle":
                    return nodeTypes.Particle;
                case "Mesh":
                    return nodeTypes.Mesh;
                default:
                    return nodeTypes.SceneXML;
            }
        }

        /// <summary>
        /// String-keyed counterpart of GetListFromClassType that matches enum member names
        /// case-sensitively. An unknown name returns a new empty list.
        /// </summary>
        public static List<String> GetListFromListName(string ListName)
        {
            switch (ListName)
            {
                case "SceneXML":
                    return IndexedItems.SceneXMLs;
                case "Container":
                    return IndexedItems.Containers;
                case "RsRef":
                    return IndexedItems.RsRefs;
                case "Milo":
                    return IndexedItems.Milos;
                case "MiloRoom":
                    return IndexedItems.MiloRooms;
                case "Particle":
                    return IndexedItems.Particles;
                case "IPLGroup":
                    return IndexedItems.IPLGroups;
                case "Mesh":
                    return IndexedItems.Meshs;
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// Returns the live result list for a kind name. Search replaces the searched kind's list
        /// after clearing the old one, so a reference held across a Search of that kind ends up on
        /// the emptied old list.
        /// </summary>
        public static List<Int32> GetIndexListFromListName(string ListName)
        {
            switch (ListName)
            {
                case "SceneXML":
                    return IndexedItems.SceneXmlIdxs;
                case "Container":
                    return IndexedItems.ContainerIdxs;
                case "RsRef":
                    return IndexedItems.RsRefIdxs;
                case "Milo":
                    return IndexedItems.MiloIdxs;
                case "MiloRoom":
                    return IndexedItems.MiloRoomIdxs;
                case "Particle":
                    return IndexedItems.ParticleIdxs;
                case "IPLGroup":
                    return IndexedItems.IPLGroupIdxs;
                case "Mesh":
                    return IndexedItems.MeshIdxs;
                default:
                    return new List<int>();
            }
        }
    }
}
