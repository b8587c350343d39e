// Stand-in for the editor framework's application and control classes (namespaces
// RSG.Editor.Controls and RSG.Editor.Controls.Commands), which can't be had here. Each is a plain
// WPF class with only the members that SelbeVan calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RSG.Editor.Controls
{
    public enum ApplicationMode { Tooling }

    /// <summary>
    /// Runs the application with the window from CreateMainWindow as its main window. An
    /// exception that reaches the UI thread unhandled is shown, naming whom to tell, and the
    /// application goes on.
    /// </summary>
    public abstract class RsApplication : Application
    {
        /// <summary>
        /// The stand-in's window has no docked panels, so there is no layout to keep either way.
        /// </summary>
        protected virtual bool MakeLayoutPersistent
        {
            get { return false; }
        }

        public virtual string AuthorEmailAddress
        {
            get { return null; }
        }

        protected abstract Window CreateMainWindow();

        public static void OnEntry(RsApplication app, ApplicationMode mode)
        {
            app.DispatcherUnhandledException += app.OnUnhandledException;
            app.Run(app.CreateMainWindow());
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            RsMessageBox.Show(e.Exception.ToString() + "\n\nPlease tell " + this.AuthorEmailAddress + " about this error.",
                              "Unhandled Exception", MessageBoxButton.OK);
            e.Handled = true;
        }
    }

    public class RsWindow : Window
    {
    }

    public class RsThemeImage : System.Windows.Controls.Image
    {
    }

    public static class RsMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(text, caption, button);
        }
    }
}

namespace RSG.Editor.Controls.Commands
{
    public class RsMenuItem : MenuItem
    {
    }

    public class RsContextMenu : ContextMenu
    {
    }
}
