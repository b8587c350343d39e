/*
 * Builds a cached index of scene XML exports. It syncs the source and cache folders from Perforce,
 * then loads every .xml under the source folder and reads its container, interior (gta_milo) and
 * editable_poly objects. Each kind of thing found goes into its own catalog document of Item
 * elements carrying a name and a numeric ID. A separate Hierarchy document nests nodes that point
 * at those IDs and holds instance positions. A single static cursor, xe_currentHierarchy, marks
 * where new hierarchy nodes go: each helper that moves it down one level moves it back up before
 * returning. The nine documents are saved to the cache folder and, outside test mode, added and
 * submitted to Perforce.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace SceneXmlCache
{
    class Program
    {
        /// <summary>
        /// Tree of Project &gt; SceneXML &gt; Container/Milo/MiloRoom/Mesh nodes, with IPLGroup,
        /// RsRef, Particle and Instance nodes below them. Nodes carry only an id that refers to an
        /// Item in the matching catalog, plus x/y/z on Instance.
        /// </summary>
        static XDocument xDoc_Hierarchy;
        /// <summary>
        /// Catalog documents, each a flat list of Item elements. They are created in Main before
        /// any scene is read, so every MakeItem_ and _to_Item helper depends on Main having set
        /// them up first.
        /// </summary>
        static XDocument xDoc_SceneXmls;
        static XDocument xDoc_Containers;
        static XDocument xDoc_RsRefs;
        static XDocument xDoc_Meshs;
        static XDocument xDoc_Milos;
        static XDocument xDoc_MiloRooms;
        static XDocument xDoc_IplGroups;
        static XDocument xDoc_Particles;

        /// <summary>
        /// One counter per catalog, each starting at 0 and shared across all scene files in a run.
        /// The id on a hierarchy node equals the id of the catalog Item it refers to.
        /// </summary>
        static int sceneXml_ID = 0;
        static int container_ID = 0;
        static int rsRef_ID = 0;
        static int mesh_ID = 0;
        static int IPLGroup_ID = 0;
        static int milo_ID = 0;
        static int miloRoom_ID = 0;
        static int particle_ID = 0;

        /// <summary>
        /// Current insertion point in the Hierarchy document. Every SceneXML, Container, Milo,
        /// MiloRoom, Mesh, IPLGroup and type node is added under it, and its placement decides the
        /// nesting.
        /// </summary>
        static XElement xe_currentHierarchy;
        static string SourceFolder;
        static string CacheFolder;
        static string ProjectName;

        /// <summary>
        /// When true, the arguments are ignored and fixed paths are used. The Perforce add/submit
        /// step is skipped, but the sync and edit calls still run.
        /// </summary>
        static bool IsTest = false;
        static void Main(string[] args)
        {
            // With any argument count other than three and IsTest false, Main does nothing at all.
            if (args.Length == 3 || IsTest == true)
            {
                if (IsTest== true)
                {
                    SourceFolder = "X:\\rdr3\\assets\\export\\levels\\rdr3\\";
                    CacheFolder = "X:\\rdr3\\assets\\maps\\SceneXmlCache\\";
                    ProjectName = "RDR";
                }
                else
                {
                    // Both folders are joined to file names by plain concatenation, so they must
                    // end with a path separator.
                    SourceFolder = args[0];
                    CacheFolder = args[1];
                    ProjectName = args[2];
                }
                

                List<String> badFiles = new List<String>();

                Stopwatch sw = new Stopwatch();
                sw.Start();

                Console.SetCursorPosition(0, 0);
                Console.WriteLine("------------------------------------------------\r");
                Console.WriteLine("          Studio SceneXML Cache Tool            \r");
                Console.WriteLine("------------------------------------------------\n");
                Console.WriteLine("***************     WARNGING     ***************\n" +
                                  "\n  Please make sure you're logged into P4 first.\n");
                Console.WriteLine("  Press any key to carry on...\n");
                Console.WriteLine("************************************************");
                Console.ReadKey();

                // Blanks the seven rows (4 to 10) that the warning box used, so the step messages
                // at rows 4 to 7 print over an empty area.
                Console.SetCursorPosition(0, 4);
                Console.WriteLine("                                                           ");
                Console.WriteLine("                                                           ");
                Console.WriteLine("                                                           ");
                Console.WriteLine("                                                           ");
                Console.WriteLine("                                                           ");
                Console.WriteLine("                                                           ");
                Console.WriteLine("                                                           ");

                // The cache files are synced and opened for edit before anything is written. In a
                // Perforce workspace, a file stays read-only until it is opened for edit, and Save
                // needs it writable.
                p4_get_files(SourceFolder);
                p4_syncEditCache();

                DirectoryInfo d = new DirectoryInfo(SourceFolder);
                FileInfo[] sceneXMLs = d.GetFiles("*.xml", SearchOption.AllDirectories);

                int fileIndex = 1;
                int fileTotal = sceneXMLs.Length;
                // Stamp of the form year month day hour minute, separated by spaces, stored on the
                // Project root.
                string date = DateTime.Now.ToString("yyyy MM dd HH mm");
                xDoc_SceneXmls = new XDocument(new XElement("SceneXmls"));
                xDoc_Hierarchy = new XDocument(new XElement("Project",
                                                new XAttribute("name", ProjectName),
                                                new XAttribute("date", date)));
                xDoc_Containers = new XDocument(new XElement("Containers"));
                xDoc_RsRefs = new XDocument(new XElement("RsRefs"));
                xDoc_Meshs = new XDocument(new XElement("Meshs"));
                xDoc_Milos = new XDocument(new XElement("Milos"));
                xDoc_MiloRooms = new XDocument(new XElement("MiloRoom"));
                xDoc_IplGroups = new XDocument(new XElement("IplGroups"));
                xDoc_Particles = new XDocument(new XElement("Particles"));

                xe_currentHierarchy = xDoc_Hierarchy.Root; // Lazy Approach to current hieriarchy scope

                foreach (FileInfo sceneXML in sceneXMLs)
                {
                    // Gives the path relative to the source folder. This only works when FullName
                    // contains SourceFolder spelled exactly the same way. Otherwise the full path
                    // is kept.
                    string formattedName = sceneXML.FullName.Replace(SourceFolder, "");
                    // Example: file 3 of 8 gives 3/8*100 = 37.5, which is shown as 37.5% with a
                    // bar of 14 '|' marks.
                    double percentage = Math.Round(((float)fileIndex / fileTotal) * 100,2);

                    Console.SetCursorPosition(0, 5);
                    Console.WriteLine("2. Processing : " + formattedName + "                           ");
                    
                    Console.SetCursorPosition(0, 6);
                    Console.WriteLine("\n[" + PercentBar(percentage) + "] " + percentage + "%       ");

                    // The Item and the SceneXML hierarchy node are added before the load is tried,
                    // so a file that fails to parse still appears in both, with no children.
                    xDoc_SceneXmls.Root.Add(new XElement("Item",
                                new XAttribute("name", formattedName),
                                new XAttribute("id", sceneXml_ID)));

                    xe_currentHierarchy = add_to_heirarchy("SceneXML", sceneXml_ID.ToString());
                    sceneXml_ID++;

                    // Only an XmlException from malformed XML is caught and recorded. Any other
                    // exception, such as a missing objects element or an unparsable position,
                    // leaves the loop and ends the run before anything is saved.
                    try
                    {
                        XDocument doc_sourceSceneXML = XDocument.Load(sceneXML.FullName);
                        IEnumerable<XElement> objects = doc_sourceSceneXML.Root.Element("objects").Elements("object");
                        foreach (var xe_object in objects)
                        {
                            // Only these three classes are handled at the top level. Other
                            // classes, including rsrefobject and gtamloroom, are picked up only as
                            // children of a container or interior.
                            switch (xe_object.Attribute("class").Value)
                            {
                                case "container":
                                    Container_to_Item(xe_object);
                                    break;

                                case "gta_milo":
                                    Interior_to_Item(xe_object);
                                    break;

                                case "editable_poly":
                                    Editpoly_to_Item(xe_object);
                                    break;
                            }
                        }
                    }

                    catch (System.Xml.XmlException)
                    {
                        badFiles.Add(sceneXML.FullName);
                    }
                    // Returns the cursor from this file's SceneXML node to the Project root, so
                    // the next file's node is added as a sibling.
                    xe_currentHierarchy = xe_currentHierarchy.Parent;
                    fileIndex++;
                }
                Console.SetCursorPosition(0, 5);
                Console.WriteLine("2. Processing : Compleate.                                                                    ");

                Console.SetCursorPosition(0, 6);
                Console.WriteLine("3. Saving XMLs...                          \n" +
                                  "                                                                    ");
                Directory.CreateDirectory(CacheFolder);
                xDoc_Hierarchy.Save(CacheFolder + "Hierarchy.xml");
                xDoc_SceneXmls.Save(CacheFolder + "SceneXmls.xml");
                xDoc_Containers.Save(CacheFolder + "Containers.xml");
                xDoc_RsRefs.Save(CacheFolder + "RsRefs.xml");
                xDoc_Milos.Save(CacheFolder + "Milos.xml");
                xDoc_MiloRooms.Save(CacheFolder + "MiloRooms.xml");
                xDoc_IplGroups.Save(CacheFolder + "IPLGroups.xml");
                xDoc_Particles.Save(CacheFolder + "Particles.xml");
                xDoc_Meshs.Save(CacheFolder + "Meshs.xml");
                Console.SetCursorPosition(0, 6);
                Console.WriteLine("3. Saving XMLs : Complete.                       \n             ");

                Console.SetCursorPosition(0, 7);
                if (IsTest== false)
                {
                    Console.WriteLine("4. P4 Adding Files...                       \n" +
                                      "                                                                ");
                    bool submitted = p4_addCache();

                    Console.SetCursorPosition(0, 7);
                    Console.WriteLine("4. P4 Adding Files : " + (submitted ? "Complete." : "Failed, check P4.") + "                            ");
                }

                sw.Stop();
                TimeSpan ts = TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds);
                // Example: 125 seconds elapsed prints as "02 Min 05 Sec".
                Console.WriteLine("------------------------------------------------\nComplete : " + String.Format("{0:D2} Min {1:D2} Sec", (int)ts.TotalMinutes, ts.Seconds) + ".\n");
                if (badFiles.Count == 0)
                {
                    Console.WriteLine("There were no errors :)");
                }
                else
                {
                    Console.WriteLine("There were " + badFiles.Count + " error(s), these files were skipped :");
                    foreach (string badFile in badFiles)
                    {
                        Console.WriteLine(badFile);
                    }
                }

                Console.Beep();
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Always returns 39 characters. The number of '|' marks is one less than value/2.5
        /// truncated: 37.5 gives 15, so 14 marks and 25 dashes, and 100 gives all 39 marks.
        /// </summary>
        static string PercentBar(double value)
        {
            string Out = "";
            for (int i = 1; i < 40; i++)
            {
                if (i < (int)(value / 2.5))
                {
                    Out += "|";
                }
                else
                {
                    Out += "-";
                }
            }
            return Out;
        }

        /// <summary>
        /// Wraps a path in double quotes so a space in it does not split it into two p4 arguments.
        /// Quotes inside the value are not escaped.
        /// </summary>
        static string QuoteArg(string value)
        {
            return "\"" + value + "\"";
        }

        /// <summary>
        /// Blocks until p4 exits and returns whether it exited with 0. Its output is not read.
        /// </summary>
        static bool p4_CMD(string cmd, string arg)
        {
            Process p4 = new Process();
            p4.StartInfo.FileName = "p4";
            p4.StartInfo.Arguments = cmd + " " + arg;
            p4.StartInfo.UseShellExecute = false;
            p4.StartInfo.CreateNoWindow = true;
            p4.Start();
            p4.WaitForExit();
            bool succeeded = p4.ExitCode == 0;
            p4.Close();
            return succeeded;
        }

        static void p4_get_files(string dir)
        {
            Console.SetCursorPosition(0, 4);
            Console.WriteLine("1. P4 Sync : " + dir + "*.xml\n");

            // In Perforce path syntax, "..." matches any depth of subfolders, so dir + "....xml"
            // selects every .xml file under dir. The exit code is ignored here.
            p4_CMD("sync", QuoteArg(dir + "....xml"));

            Console.SetCursorPosition(0, 4);
            Console.WriteLine("1. P4 Sync : Complete.                                                     ");
        }

        static void p4_syncEditCache()
        {
            // Sync comes before edit so the files are opened at their latest revision. Both exit
            // codes are ignored.
            p4_CMD("sync", QuoteArg(CacheFolder + "....xml"));
            p4_CMD("edit", QuoteArg(CacheFolder + "....xml"));
        }

        /// <summary>
        /// Each file gets its own add and submit, so one run can make up to nine changelists.
        /// Returns whether every submit succeeded; a failed add makes its submit fail too.
        /// </summary>
        static bool p4_addCache()
        {
            bool submitted = true;
            string[] xmls = new string[] { "Hierarchy", "SceneXmls", "Containers", "RsRefs", "Meshs", "Milos", "MiloRooms", "IPLGroups", "Particles" };
            foreach (string xml in xmls)
            {
                p4_CMD("add", QuoteArg(CacheFolder + xml + ".xml"));
                submitted &= p4_CMD("submit", "-d \"SceneXmlCache AutoSubmit\" " + QuoteArg(CacheFolder + xml + ".xml"));
            }
            return submitted;
        }

        /// <summary>
        /// SingleOrDefault throws if two children match. That cannot happen for the IPLGroup, RsRef
        /// and Particle nodes, because this method is the only place they are created, and it adds
        /// one only when none exists.
        /// </summary>
        static XElement ReturnMatchOrMakeNew (string type, string attr, string value, XElement parent) //Makes new in parent scope, or returns the match in that scope.
        {
            XElement returnElem = parent.Elements(type).SingleOrDefault(x => x.Attribute(attr).Value == value);
            if (returnElem == null)
            {
                returnElem = new XElement(type, new XAttribute(attr, value));
                parent.Add(returnElem);
            }
            return returnElem;
        }

        /// <summary>
        /// Deduplicates by name within one catalog. The counter passed by ref advances only when a
        /// new Item is made. Example: names a, b, a get ids 0, 1, 0, and the counter ends at 2.
        /// </summary>
        static XElement MakeItem_Base(string name, XElement parent, ref int ID)
        {
            XElement returnItem = parent.Elements().SingleOrDefault(x => x.Attribute("name").Value == name);
            if (returnItem == null)
            {
                returnItem = new XElement("Item",
                                new XAttribute("name", name),
                                new XAttribute("id", ID));
                parent.Add(returnItem);
                ID++;
            }
            return returnItem;
        }

        static XElement MakeItem_RsRef (string name)
        {
            return MakeItem_Base(name, xDoc_RsRefs.Root, ref rsRef_ID);
        }
        static XElement MakeItem_Mesh(string name)
        {
            return MakeItem_Base(name, xDoc_Meshs.Root, ref mesh_ID);
        }
        static XElement MakeItem_IPLGroup(string name)
        {
            return MakeItem_Base(name, xDoc_IplGroups.Root, ref IPLGroup_ID);
        }
        static XElement MakeItem_Particle(string name)
        {
            return MakeItem_Base(name, xDoc_Particles.Root, ref particle_ID);
        }

        /// <summary>
        /// Always appends a new node, even if one with the same id already exists, and does not
        /// move the cursor itself. The caller assigns the result to the cursor and later steps back
        /// to Parent.
        /// </summary>
        static XElement add_to_heirarchy(string node, string ID)
        {
            XElement xe_new = new XElement(node, new XAttribute("id", ID));
            xe_currentHierarchy.Add(xe_new);
            return xe_new;
        }

        static void AddInstance(string type, XElement xe_source, XElement xe_item)
        {
            // Reuses the type node for this item under the current scope. Several instances of the
            // same RsRef or Particle within one container therefore collect as Instance children
            // of a single node.
            xe_currentHierarchy = ReturnMatchOrMakeNew(type, "id", xe_item.Attribute("id").Value, xe_currentHierarchy);
            XElement xe_inst = new XElement("Instance");
            xe_currentHierarchy.Add(xe_inst);

            // Throws if the source object has no transform/object/position element. The scene
            // files write "1.5" whatever the locale, so the invariant culture reads them.
            XElement xe_pos = xe_source.Element("transform").Element("object").Element("position");
            // The float is widened to double and rounded to two decimals. Example: "1.2345" is
            // stored as 1.23.
            xe_inst.SetAttributeValue("x", Math.Round(float.Parse(xe_pos.Attribute("x").Value, CultureInfo.InvariantCulture), 2));
            xe_inst.SetAttributeValue("y", Math.Round(float.Parse(xe_pos.Attribute("y").Value, CultureInfo.InvariantCulture), 2));
            xe_inst.SetAttributeValue("z", Math.Round(float.Parse(xe_pos.Attribute("z").Value, CultureInfo.InvariantCulture), 2));

            // ReturnMatchOrMakeNew always returns a direct child of the cursor, so one step up
            // restores the scope the caller had.
            xe_currentHierarchy = xe_currentHierarchy.Parent;
        }


        /// <summary>
        /// Unlike MakeItem_Base, this never dedupes by name: every container, interior or room
        /// occurrence gets a fresh Item and ID. Particles are gathered from all descendants outside
        /// nested interiors and rooms before the direct children are walked, so their instances sit
        /// directly under this node.
        /// </summary>
        static void ProcessBase(XElement xe_input, XElement Parent, string itemClass, ref int ID)
        {
            // Reading the name with .Value throws if the object has no name attribute. The new ID
            // is used both in the catalog and in the hierarchy node.
            XElement xe_out = new XElement("Item",
                                new XAttribute("name", xe_input.Attribute("name").Value),
                                new XAttribute("id", ID));
            Parent.Add(xe_out);
            xe_currentHierarchy = add_to_heirarchy(itemClass, ID.ToString());
            ID++;

            // A particle inside a nested room or interior is left to that one's own ProcessBase.
            checkChildrenForParticles(xe_input);

            item_loopChildren(xe_input);
            // Undoes the add_to_heirarchy step above, after all nested rooms and interiors have
            // restored the cursor to this node.
            xe_currentHierarchy = xe_currentHierarchy.Parent;
        }

        static void Container_to_Item(XElement xe_input)
        {
            ProcessBase(xe_input, xDoc_Containers.Root, "Container", ref container_ID);
        }

        static void Interior_to_Item(XElement xe_input)
        {
            ProcessBase(xe_input, xDoc_Milos.Root, "Milo", ref milo_ID);
        }

        static void MiloRoom_to_Item(XElement xe_input)
        {
            ProcessBase(xe_input, xDoc_MiloRooms.Root, "MiloRoom", ref miloRoom_ID);
        }

        static void RsRef_to_Item(XElement xe_object)
        {
            // Only the presence of a "Dont Export" attribute is checked. Its value is never read.
            if (HasAttribute(xe_object, "Dont Export") == false)
            {
                bool made_int_grp = false;
                // Single throws unless exactly one objectName parameter exists in the first
                // paramblock.
                string name = (from x in xe_object.Element("paramblocks").Element("paramblock").Elements("parameter")
                               where x.Attribute("name").Value == "objectName"
                               select x).Single().Attribute("value").Value;
                
                XElement xe_rsRef = MakeItem_RsRef(name);

                if (HasAttribute(xe_object, "IPL Group") == true)
                {
                    made_int_grp = true;
                    XElement xe_iplGroup = MakeItem_IPLGroup(GetAttribute(xe_object, "IPL Group"));
                    // The instance is nested under an IPLGroup node in the current scope, so
                    // references sharing a group within a container end up under one IPLGroup
                    // node.
                    xe_currentHierarchy = ReturnMatchOrMakeNew("IPLGroup", "id", xe_iplGroup.Attribute("id").Value, xe_currentHierarchy);
                }

                AddInstance("RsRef", xe_object, xe_rsRef);

                // Steps back out of the IPLGroup node. Without this, later siblings would be
                // nested inside the group.
                if (made_int_grp)
                {
                    xe_currentHierarchy = xe_currentHierarchy.Parent;
                }
            }
        }

        static void checkChildrenForParticles(XElement xe_input)
        {
            // Ancestors yields the nearest parent first, and TakeWhile stops at xe_input. Only the
            // objects between the particle and xe_input are tested, so xe_input being a gta_milo
            // itself does not exclude its own particles. A particle under a room inside that
            // interior is excluded and left to the room.
            IEnumerable<XElement> xe_particles = (from x in xe_input.Descendants("object")
                                                  where x.Attribute("class") != null && x.Attribute("class").Value == "rsn_particle"
                                                  && !x.Ancestors("object").TakeWhile(a => a != xe_input)
                                                       .Any(a => (string)a.Attribute("class") == "gtamloroom" || (string)a.Attribute("class") == "gta_milo")
                                                  select x);
            if (xe_particles != null)
            {
                foreach (XElement xe_in_part in xe_particles)
                {
                    if (HasAttribute(xe_in_part, "Dont Export") == false)
                    {
                        // The particle's name is taken from the first attribute element, whatever
                        // that attribute is named.
                        string particleName = xe_in_part.Element("attributes").Element("attribute").Attribute("value").Value;
                        XElement xe_particle = MakeItem_Particle(particleName);
                        AddInstance("Particle", xe_in_part, xe_particle);
                    }
                }
            }
        }

        static void Editpoly_to_Item(XElement xe_input)
        {
            if (HasAttribute(xe_input, "Dont Export") == false)
            {
                // The mesh catalog deduplicates by name, but each occurrence still gets its own
                // Mesh hierarchy node. No Instance is written for the mesh itself, only for the
                // particles found under it.
                XElement xe_mesh = MakeItem_Mesh(xe_input.Attribute("name").Value);
                xe_currentHierarchy = add_to_heirarchy("Mesh", xe_mesh.Attribute("id").Value);
                checkChildrenForParticles(xe_input);

                xe_currentHierarchy = xe_currentHierarchy.Parent;
            }
        }

        static void item_loopChildren(XElement item)
        {
            // Only direct object children of the children element are examined. An object without
            // children adds nothing beyond its particles.
            XElement xe_children = item.Element("children");
            if (xe_children != null)
            {
                IEnumerable<XElement> xe_mchild = xe_children.Elements("object");
                foreach (XElement xe_object in xe_mchild)
                {
                    // Classes other than these three are ignored here. An interior or room placed
                    // deeper than a direct child is not walked.
                    switch (xe_object.Attribute("class").Value)
                    {
                        case "rsrefobject":
                            RsRef_to_Item(xe_object);
                            break;

                        case "gtamloroom":
                            MiloRoom_to_Item(xe_object);
                            break;

                        case "gta_milo":
                            Interior_to_Item(xe_object);
                            break;
                    }
                }
            }
        }

        static string GetAttribute(XElement xe_object, string attr)
        {
            // This is called only after HasAttribute has returned true, so the matching attribute
            // element is known to exist.
            XElement attribute = xe_object.Element("attributes").Elements("attribute").SingleOrDefault(i => i.Attribute("name").Value == attr);
            return attribute.Attribute("value").Value;
        }

        static bool HasAttribute(XElement xe_object, string attr)
        {
            // The object must have an attributes element, or this throws. SingleOrDefault also
            // throws if two attributes share the same name.
            XElement attribute = xe_object.Element("attributes").Elements("attribute")
                                          .SingleOrDefault(i => i.Attribute("name").Value == attr);
            if (attribute == null)
            {
                return false;
            }
            return true;
        }
    }
}
