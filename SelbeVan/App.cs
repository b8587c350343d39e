/*
 * Hosts the program's entry point and small helpers for the main window: one-way value converters
 * for bindings, a blocking source-control file sync, a fire-and-forget warp that goes through an
 * external command tool, and a newest-first search history. Main passes a new App to the
 * framework's entry routine, which gets its window from CreateMainWindow. Each converter throws if
 * a binding tries to convert back. SearchHistory keeps one static list that every caller in the
 * process shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using RSG.Editor;
using RSG.Editor.Controls;
namespace SelbeVan
{
    class App : RsApplication
    {
        protected override bool MakeLayoutPersistent
        {
            get { return true; }
        }

        /// <summary>
        /// WPF needs the entry thread to be a single-threaded apartment, and window creation fails
        /// without this attribute.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // With OnMainWindowClose, closing the window returned by CreateMainWindow ends the
            // process even if other windows are still open.
            RsApplication.OnEntry(new App { ShutdownMode = ShutdownMode.OnMainWindowClose }, ApplicationMode.Tooling);
        }

        protected override Window CreateMainWindow()
        {
            return new MainWindow();
        }

        public override string AuthorEmailAddress
        {
            get
            {
                return "*Default_Tech_Art@tools.example";
            }
        }
    }

    /// <summary>
    /// Hides an element while a bound flag is set: true gives Collapsed and false gives Visible.
    /// The value must be a boxed bool, so a null or any other type throws at the cast.
    /// </summary>
    public class BoolVisInvertConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool b = (bool)value;
            if (b == true)
                return System.Windows.Visibility.Collapsed;
            return System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a positive count in square brackets, so 3 becomes "[3]", while 0 or a negative count
    /// becomes an empty string and nothing is shown. The bound value must be a boxed int.
    /// </summary>
    public class AddBracketsConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int i = (int)value;
            if(i < 1)
            {
                return "";
            }
            return "[" + value.ToString() + "]";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps a node kind to a pack URI string for its tree icon. Some kinds share an icon: Project
    /// and MiloRoom share one, and Milo and Mesh share another. Any kind not listed gets an empty
    /// string.
    /// </summary>
    public class TypeToImageSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string packUri = "pack://application:,,,/SelbeVan;component/Resources/";
            nodeTypes type = (nodeTypes)value;
            switch (type)
            {
                case (nodeTypes.Project):
                    return packUri + "CubeGrey16.png";
                case (nodeTypes.SceneXML):
                    return packUri + "Document16.png";
                case (nodeTypes.RsRef):
                    return packUri + "CubeGreen16.png";
                case (nodeTypes.Instance):
                    return packUri + "Axis16.png";
                case (nodeTypes.Container):
                    return packUri + "CubeYellow16.png";
                case (nodeTypes.Milo):
                    return packUri + "CubeBlue16.png";
                case (nodeTypes.MiloRoom):
                    return packUri + "CubeGrey16.png";
                case (nodeTypes.IPLGroup):
                    return packUri + "Icon_bracket.png";
                case (nodeTypes.Particle):
                    return packUri + "Particle16.png";
                case (nodeTypes.Mesh):
                    return packUri + "CubeBlue16.png";
                default:
                    return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    static class P4
    {
        /// <summary>
        /// Starts the source-control command-line client to force-sync one file and blocks the
        /// calling thread until it exits. Its exit code and output are not read.
        /// </summary>
        public static void SyncFile(string file)
        {
            System.Diagnostics.Process SyncProc = new System.Diagnostics.Process();
            SyncProc.StartInfo.FileName = "p4";
            // Double quotes are removed from the path so it stays a single quoted argument, and
            // null becomes an empty path; for example a"b.txt is passed as "ab.txt".
            SyncProc.StartInfo.Arguments = "sync -f \"" + (file ?? "").Replace("\"", "") + "\"";
            SyncProc.StartInfo.UseShellExecute = false;
            SyncProc.StartInfo.CreateNoWindow = true;
            SyncProc.Start();
            SyncProc.WaitForExit();
            SyncProc.Close();
        }
    }

    public class ProjectMenuItem : RSG.Editor.Controls.Commands.RsMenuItem
    {
        public String Source { get; set; }
        public String Cache { get; set; }
        public String Data { get; set; }
    }

    static class RAG
    {
        /// <summary>
        /// Writes a two-line command script and passes its path to an external command tool. The
        /// first line sets the warp values from xyz and the second triggers the warp. xyz is placed
        /// inside quotes unchanged, so it should hold the space-separated values that the widget
        /// name lists.
        /// </summary>
        public static void Warp(string xyz)
        {
            string rag_warp = @"X:\gta5\tools_ng\bin\rag\warp.txt";
            string[] lines = {
                                     "widget \"Debug/Warp Player x y z h vx vy vz\" \"" + xyz + "\"",
                                     "widget \"Debug/Warp now\"",
                             };
            // The script file is overwritten on each call, and it has to be fully written before
            // the tool below is started, because the tool reads it.
            System.IO.File.WriteAllLines(rag_warp, lines);
            System.Diagnostics.ProcessStartInfo cmdInfo = new System.Diagnostics.ProcessStartInfo();
            cmdInfo.FileName = @"X:\gta5\tools_ng\bin\rag\ragcmd.exe";
            cmdInfo.Arguments = rag_warp;
            cmdInfo.RedirectStandardOutput = false;
            cmdInfo.UseShellExecute = false;
            cmdInfo.CreateNoWindow = true;
            // The process is not awaited, and its output goes to its own hidden console; its handle
            // is released at once and the warp runs after this method returns.
            System.Diagnostics.Process.Start(cmdInfo).Dispose();
        }
    }



    /// <summary>
    /// Past searches, newest first, shared across the whole process. The static constructor makes
    /// sure History starts as an empty list rather than null.
    /// </summary>
    public static class SearchHistory
    {
        public static List<SearchHistoryItem> History { get; set; }

        static SearchHistory()
        {
            History = new List<SearchHistoryItem>();
        }

        /// <summary>
        /// Each new entry is inserted at 0, and GetHistoryAt removes entries only from the front,
        /// so index 0 is always the latest search.
        /// </summary>
        internal static void AddNew(string SearchText, bool IsExactMatch, int ComboBoxSelectionIdx)
        {
            History.Insert(0, new SearchHistoryItem(SearchText, IsExactMatch, ComboBoxSelectionIdx));
        }

        /// <summary>
        /// Returns the entry at idx and drops it together with every newer entry before it. For
        /// example, with [c, b, a] and idx 1 it returns b and leaves [a]. An idx at or past the end
        /// returns null and leaves the history unchanged.
        /// </summary>
        internal static SearchHistoryItem GetHistoryAt(int idx)
        {
            if(idx < History.Count)
            {
                SearchHistoryItem item = History[idx];
                // Skip builds a new list, so code still holding the old History reference keeps
                // seeing the old entries.
                History = History.Skip(idx + 1).ToList();
                return item;
            }
            return null;
        }
    }


    /// <summary>
    /// One recorded search: the text, whether exact matching was on, and the combo box selection
    /// index that was passed to AddNew.
    /// </summary>
    public class SearchHistoryItem
    {
        public SearchHistoryItem(string searchText, bool isExact, int typeIdx)
        {
            SearchText = searchText;
            IsExact = isExact;
            TypeIdx = typeIdx;
        }

        public String SearchText { get; set; }
        public Boolean IsExact { get; set; }
        public int TypeIdx { get; set; }
    }
}
