/*
 * Tests the tree built from the cached hierarchy: naming a node from its type's list, expanding
 * one level of children, and printing as tab-indented lines. It also covers inserting copies under
 * nodes of a given type, and finding or isolating the selected node's scene file. xUnit creates a
 * new instance for each test, so each test gets its own TreeviewManager. Each also reloads the
 * cache's lists and hierarchy before running.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SelbeVan.Tests
{
    public class TreeviewManagerTests
    {
        private readonly TreeviewManager tree = new TreeviewManager();
        private readonly XElement project = SceneCache.Load().Root;

        private XElement SceneXml(string name)
        {
            // A scene element's id is its file's index in the SceneXMLs list, so a file name maps
            // to its element without fixed ids.
            string id = IndexedItems.SceneXMLs.IndexOf(name).ToString();
            return this.project.Elements("SceneXML").Single(x => x.Attribute("id").Value == id);
        }

        [Fact]
        public void NodeIsNamedFromTheListOfItsType()
        {
            // The only RsRef directly under town_cont is prop_crate; its id 1 is looked up in the
            // RsRefs list to give the name.
            SceneXmlTreeNode node = this.tree.NodeFromXElement(this.SceneXml("town.xml").Element("Container").Element("RsRef"));
            Assert.Equal("prop_crate", node.Name);
            Assert.Equal(nodeTypes.RsRef, node.Type);
            Assert.Equal(1, node.ID);
        }

        [Fact]
        public void ShowChildrenListsInstancesUnderReferencesAndParticles()
        {
            this.tree.SelectedItem = this.tree.NodeFromXElement(this.SceneXml("town.xml").Element("Container"));
            this.tree.ShowSelectedNodesChildren();
            // Children come in document order and only one level deep: the IPLGroup node has no
            // children yet, while a reference's child is its instance, named from its position,
            // here "10 20 30".
            Assert.Equal(new[] { "IPLGroup | town_group", "RsRef | prop_crate" }, this.tree.SelectedItem.Children.Select(x => x.Type + " | " + x.Name));
            Assert.Empty(this.tree.SelectedItem.Children[0].Children);
            Assert.Equal("10 20 30", this.tree.SelectedItem.Children[1].Children.Single().Name);

            this.tree.SelectedItem = this.tree.NodeFromXElement(this.SceneXml("interiors/house.xml").Element("Mesh"));
            this.tree.ShowSelectedNodesChildren();
            SceneXmlTreeNode particle = this.tree.SelectedItem.Children.Single();
            Assert.Equal("fx_smoke", particle.Name);
            Assert.Equal(nodeTypes.Instance, particle.Children.Single().Type);
        }

        [Fact]
        public void TreePrintsAsIndentedLinesAndWedgesACopyOfTheTargetUnderEachNodeOfTheType()
        {
            // The root's children must be shown before a scene node can be found among them, and
            // the scene's own children before they can print.
            this.tree.MakeRoot(this.project);
            this.tree.SelectedItem = this.tree.GetRoot();
            this.tree.ShowSelectedNodesChildren();
            SceneXmlTreeNode house = this.tree.GetRoot().Children.Single(x => x.Name == "interiors/house.xml");
            this.tree.SelectedItem = house;
            this.tree.ShowSelectedNodesChildren();
            // Recursive printing indents each level by one tab and writes each node as type, bar
            // and name; with depth 2 and no recursion, only that node's line comes out.
            Assert.Equal("SceneXML | interiors/house.xml\n\tMilo | house_int\n\tMesh | rock_mesh\n", this.tree.NodeToString(house, 0, true));
            Assert.Equal("\t\tMilo | house_int\n", this.tree.NodeToString(house.Children[0], 2, false));

            this.tree.SelectedItem = house.Children[0];
            this.tree.ShowSelectedNodesChildren();
            SceneXmlTreeNode target = this.tree.NodeFromXElement(this.SceneXml("town.xml").Element("Container"));
            // A copy of the town container is placed under each Milo reachable from the root and
            // takes over that Milo's existing children, so kitchen now prints one level deeper,
            // under town_cont.
            this.tree.InsertChildNodeByType(nodeTypes.Milo, target, this.tree.GetRoot());
            Assert.Equal("SceneXML | interiors/house.xml\n\tMilo | house_int\n\t\tContainer | town_cont\n\t\t\tMiloRoom | kitchen\n\tMesh | rock_mesh\n",
                         this.tree.NodeToString(house, 0, true));
            Assert.NotSame(target, house.Children[0].Children[0]);
        }

        [Fact]
        public void SelectedNodeGivesItsSceneXmlFileAndCanBeIsolated()
        {
            this.tree.MakeRoot(this.project);
            XElement instance = this.SceneXml("interiors/house.xml").Descendants("Instance").First();
            // AddInstance returns the node it adds for the element, which is then selected; the
            // file name is expected as it is spelled in SceneXMLs.
            SceneXmlTreeNode selected = this.tree.AddInstance(instance);
            this.tree.SelectedItem = selected;
            Assert.Equal("interiors/house.xml", this.tree.SceneXmlFromSelectedItem());

            // After isolating, the selected node is the tree's only root.
            this.tree.IsolateSelected();
            Assert.Same(selected, this.tree.GetRoot());
            Assert.Single(this.tree.Nodes);
        }
    }
}
