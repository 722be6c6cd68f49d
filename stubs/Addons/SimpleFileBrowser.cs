// Stand-in for the SimpleFileBrowser add-on: only its "is a dialog open" flag.
namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        // True only while one of this add-on's dialogs is open; nothing here opens one.
        public static bool IsOpen { get; private set; }
    }
}
