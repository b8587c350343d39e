/*
 * Checks the cache that the generator wrote from the test scenes: the hierarchy's shape and
 * rounded positions, the name lists without duplicates, and the error summary. It also checks that
 * a wrong argument count creates no cache folder. Both helpers read a cache file's root element.
 * Names returns the name attribute of each Item in document order, so an array index is the id the
 * hierarchy uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SelbeVan.Tests
{
    public class SceneXmlCacheTests
    {
        private static XElement Load(string file)
        {
            return XDocument.Load(SceneCache.CacheFolder + file).Root;
        }

        private static string[] Names(string file)
        {
            return Load(file).Elements("Item").Select(x => x.Attribute("name").Value).ToArray();
        }

        [Fact]
        public void GeneratorWritesTheCacheFromAFolderOfSceneXmlFiles()
        {
            string output = SceneCache.Output;

            XElement project = Load("Hierarchy.xml");
            Assert.Equal("Test_Project", project.Attribute("name").Value);

            // Files are named relative to the source folder; the ids follow their order.
            string[] sceneXmls = Names("SceneXmls.xml");
            // Scene ids are not assumed; each scene element is found by the position of its file
            // name in SceneXmls.xml.
            XElement town = project.Elements("SceneXML").Single(x => x.Attribute("id").Value == Array.IndexOf(sceneXmls, "town.xml").ToString());
            XElement house = project.Elements("SceneXML").Single(x => x.Attribute("id").Value == Array.IndexOf(sceneXmls, "interiors/house.xml").ToString());

            XElement grouped = town.Element("Container").Element("IPLGroup").Element("RsRef").Element("Instance");
            // Positions keep two decimals even under the German locale: 1.234 becomes 1.23, -3.456
            // becomes -3.46, and 2.5 stays 2.5 with no trailing zero.
            Assert.Equal(new[] { "1.23", "2.5", "-3.46" }, new[] { "x", "y", "z" }.Select(a => grouped.Attribute(a).Value));
            // prop_barrel is met first and takes id 0, so prop_crate, the only reference directly
            // under the container, has id 1; the grouped barrel sits a level lower, under
            // IPLGroup.
            Assert.Equal("1", town.Element("Container").Elements("RsRef").Single().Attribute("id").Value);
            // The barrel in the kitchen reuses id 0 from the town scene.
            Assert.Equal("0", house.Element("Milo").Element("MiloRoom").Element("RsRef").Attribute("id").Value);
            Assert.NotNull(house.Element("Mesh").Element("Particle").Element("Instance"));
            // A particle in a room is recorded under the room only, not again under its interior.
            Assert.Empty(house.Element("Milo").Elements("Particle"));
            Assert.Single(house.Element("Milo").Element("MiloRoom").Element("Particle").Elements("Instance"));

            // prop_barrel is used twice and has one id; the "Dont Export" reference is absent.
            Assert.Equal(new[] { "prop_barrel", "prop_crate" }, Names("RsRefs.xml"));
            Assert.Equal(new[] { "town_cont" }, Names("Containers.xml"));
            Assert.Equal(new[] { "town_group" }, Names("IPLGroups.xml"));
            Assert.Equal(new[] { "house_int" }, Names("Milos.xml"));
            Assert.Equal(new[] { "kitchen" }, Names("MiloRooms.xml"));
            Assert.Equal(new[] { "rock_mesh" }, Names("Meshs.xml"));
            Assert.Equal(new[] { "fx_smoke" }, Names("Particles.xml"));

            // The broken file is named by its full path on the line after the count.
            Assert.Contains("1 error(s), these files were skipped :\n" + SceneCache.BrokenFile, output);
        }

        [Fact]
        public void WrongNumberOfArgumentsWritesNothing()
        {
            // Two arguments instead of three, with a folder name no other test uses, so its
            // absence shows nothing was written.
            string cache = Path.Combine(SceneCache.Root, "unused") + "/";
            SceneCache.Run(SceneCache.DataFolder, cache);
            Assert.False(Directory.Exists(cache));
        }
    }
}
