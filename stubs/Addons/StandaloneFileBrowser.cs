// Stand-in for the standalone file browser add-on (SFB): native dialogs become console prompts.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // Prints the title and reads one line from standard input; an existing folder is the answer.
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            string path = Ask(title);
            return path != null && Directory.Exists(path) ? new[] { Path.GetFullPath(path) } : new string[0];
        }

        // Same, for an existing file whose extension is one of the filters' (any file without filters).
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] allowed = (extensions ?? new ExtensionFilter[0]).SelectMany(f => f.Extensions ?? new string[0]).ToArray();
            string path = Ask(allowed.Length > 0 ? $"{title} ({string.Join(", ", allowed)})" : title);
            if (path == null || !File.Exists(path))
            {
                return new string[0];
            }
            string extension = Path.GetExtension(path).TrimStart('.');
            bool ok = allowed.Length == 0 || allowed.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
            return ok ? new[] { Path.GetFullPath(path) } : new string[0];
        }

        private static string Ask(string prompt)
        {
            Console.WriteLine($"[Diálogo] {prompt}:");
            string line = Console.In.ReadLine()?.Trim();
            return string.IsNullOrEmpty(line) ? null : line;
        }
    }
}
