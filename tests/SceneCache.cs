/*
 * Builds a throwaway folder of scene data in the system temp directory and runs the cache
 * generator over it, so the tests read a real cache rather than hand-written files. Generate
 * writes two valid scene files and one truncated one, then calls Run. Run launches the generator
 * under mono with German number formatting and answers its key waits through standard input. The
 * Lazy field means that happens at most once per test process, whichever test first touches Output
 * or Load. Load then refills the static name lists from the written cache files before returning
 * the hierarchy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace SelbeVan.Tests
{
    /// <summary>
    /// A folder of scene XML files made for the tests, and the cache that SceneXmlCache.exe writes
    /// from it, run as a user runs it: under Mono and a German locale, with stubs/ first on PATH
    /// and a key press before and after.
    /// </summary>
    public static class SceneCache
    {
        /// <summary>
        /// A new GUID-named folder for each test process keeps runs from reading each other's
        /// cache; nothing here deletes it afterwards.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "SelbeVanTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The trailing slash lets file names be appended by plain string concatenation, as Load
        /// and Generate do.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Root, "data") + "/";
        public static readonly string CacheFolder = Path.Combine(Root, "cache") + "/";
        /// <summary>
        /// Public so a test can match the exact path that the generator reports as skipped.
        /// </summary>
        public static readonly string BrokenFile = Path.Combine(Root, "data", "broken.xml");

        /// <summary>
        /// Lazy's default thread-safety mode runs Generate once even if two readers race, and keeps
        /// the printed text for later readers.
        /// </summary>
        private static readonly Lazy<string> output = new Lazy<string>(Generate);

        /// <summary>
        /// What the generator printed; the cache is written on first use.
        /// </summary>
        public static string Output { get { return output.Value; } }

        /// <summary>
        /// Fills the name lists from the cache as MainVM.LoadXMLs does, and returns its hierarchy.
        /// </summary>
        public static XDocument Load()
        {
            _ = Output; // writes the cache on first use
            // Each list's order gives the ids: index 0 in RsRefs.xml is the reference whose id is
            // 0 in the hierarchy, which the search and tree tests depend on.
            IndexedItems.SceneXMLs = IndexedItems.XML_To_List(CacheFolder + "SceneXmls.xml");
            IndexedItems.Containers = IndexedItems.XML_To_List(CacheFolder + "Containers.xml");
            IndexedItems.RsRefs = IndexedItems.XML_To_List(CacheFolder + "RsRefs.xml");
            IndexedItems.Meshs = IndexedItems.XML_To_List(CacheFolder + "Meshs.xml");
            IndexedItems.Milos = IndexedItems.XML_To_List(CacheFolder + "Milos.xml");
            IndexedItems.MiloRooms = IndexedItems.XML_To_List(CacheFolder + "MiloRooms.xml");
            IndexedItems.Particles = IndexedItems.XML_To_List(CacheFolder + "Particles.xml");
            IndexedItems.IPLGroups = IndexedItems.XML_To_List(CacheFolder + "IPLGroups.xml");
            return XDocument.Load(CacheFolder + "Hierarchy.xml");
        }

        /// <summary>
        /// Builds one rsrefobject element from three arguments pasted in as raw XML text, so
        /// attributes must be a well-formed fragment or empty, and position a run of x, y and z
        /// attributes.
        /// </summary>
        private static string RsRef(string objectName, string attributes, string position)
        {
            return "<object class=\"rsrefobject\" name=\"ref\"><attributes>" + attributes + "</attributes>" +
                   "<paramblocks><paramblock><parameter name=\"objectName\" value=\"" + objectName + "\"/></paramblock></paramblocks>" +
                   "<transform><object><position " + position + "/></object></transform></object>";
        }

        private static string Generate()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "interiors"));
            // The town scene has one container holding three references: prop_barrel in IPL group
            // town_group at 1.234, 2.5, -3.456 to test rounding; prop_crate with no attributes;
            // and prop_hidden, marked Dont Export, which the cache is expected to leave out.
            File.WriteAllText(DataFolder + "town.xml",
                "<scene><objects><object class=\"container\" name=\"town_cont\"><children>" +
                RsRef("prop_barrel", "<attribute name=\"IPL Group\" value=\"town_group\"/>", "x=\"1.234\" y=\"2.5\" z=\"-3.456\"") +
                RsRef("prop_crate", "", "x=\"10\" y=\"20\" z=\"30\"") +
                RsRef("prop_hidden", "<attribute name=\"Dont Export\" value=\"true\"/>", "x=\"0\" y=\"0\" z=\"0\"") +
                "</children></object></objects></scene>");
            // Puts a particle and a second prop_barrel in room kitchen of interior house_int, and
            // another fx_smoke particle under mesh rock_mesh, so one reference name and one
            // particle name each occur twice.
            File.WriteAllText(DataFolder + "interiors/house.xml",
                "<scene><objects><object class=\"gta_milo\" name=\"house_int\"><children>" +
                "<object class=\"gtamloroom\" name=\"kitchen\"><children>" +
                "<object class=\"rsn_particle\" name=\"p\"><attributes><attribute name=\"Particle Name\" value=\"fx_smoke\"/></attributes>" +
                "<transform><object><position x=\"2\" y=\"2\" z=\"2\"/></object></transform></object>" +
                RsRef("prop_barrel", "", "x=\"5\" y=\"6\" z=\"7\"") +
                "</children></object></children></object>" +
                "<object class=\"editable_poly\" name=\"rock_mesh\"><attributes/><children>" +
                "<object class=\"rsn_particle\" name=\"p\"><attributes><attribute name=\"Particle Name\" value=\"fx_smoke\"/></attributes>" +
                "<transform><object><position x=\"1\" y=\"1\" z=\"1\"/></object></transform></object>" +
                "</children></object></objects></scene>");
            // The unclosed tags make this file unparsable, giving the generator exactly one error
            // to report.
            File.WriteAllText(BrokenFile, "<scene><objects>");
            // The three arguments are the source folder, the cache folder and the project name.
            return Run(DataFolder, CacheFolder, "Test_Project");
        }

        public static string Run(params string[] args)
        {
            // Walks up from the test binary's folder until one holds stubs/p4 and takes that as
            // the repository root; TrimEnd drops a trailing slash so GetDirectoryName moves up a
            // level instead of only stripping the slash.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "p4")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));

            ProcessStartInfo info = new ProcessStartInfo("mono");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SceneXmlCache.exe"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            // A comma-decimal locale, in which the scene files' "1.5" must still read as 1.5.
            info.Environment["LC_ALL"] = "de_DE.UTF-8";
            // Putting the repository's stubs folder ahead of the inherited PATH makes any command
            // the generator looks up by name resolve there first.
            info.Environment["PATH"] = Path.Combine(root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Two newlines answer both key waits; closing the stream means any further read
                // sees end of input instead of blocking.
                process.StandardInput.Write("\n\n");
                process.StandardInput.Close();
                // Reading all output before waiting keeps the child from stalling on a full pipe
                // while this thread waits for its exit; the wait of 60 seconds then only bounds
                // the exit itself.
                string printed = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(60000))
                    throw new TimeoutException("SceneXmlCache.exe did not finish");
                return printed;
            }
        }
    }
}
