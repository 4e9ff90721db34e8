/*
 * Works out and creates the folder layout for schemas, includes and plugins under the machine-wide
 * application data folder, then hands out paths in it and temporary file names. The static
 * constructor builds every folder once, stores each with a trailing separator, and sets Valid.
 * GetFileName and GetFolder read those stored fields and return an empty string while Valid is
 * false. NormalizeFolder and DenormalizeFolder add or strip the trailing separator, so stored
 * paths can be joined by plain concatenation. GetTempFileName probes the temp folder using a
 * shared counter.
 */
namespace Gartalia.DOMUtils
{
    public static class FileManager
    {
        #region Constants

        /// <summary>
        /// Defaults that the static constructor copies into PreswapSize and PremapSize: 64 KiB and
        /// 4 KiB.
        /// </summary>
        private const long PRESWAP_SIZE = 65536L;
        private const long PREMAP_SIZE = 4096L;

        private const string s_root1 = "Gartalia";
        private const string s_root2 = "BinaryDOM";

        private const string s_binschemas = "BinSchemas";
        private const string s_textschemas = "TextSchemas";
        private const string s_includes = "Includes";
        private const string s_plugins = "Plugins";

        #endregion

        #region Private data.

        /// <summary>
        /// Shared counter for temporary file names. It starts at 1 and grows only when a candidate
        /// name already exists.
        /// </summary>
        private static long filenumber;

        private static readonly string root;

        private static readonly string binschemas;
        private static readonly string textschemas;
        private static readonly string includes;
        private static readonly string plugins;

        /// <summary>
        /// Temporary folder, always kept with a trailing separator. It starts as the system temp
        /// path and can be replaced through TempPath.
        /// </summary>
        private static string temp;

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the static constructor, and true only once every folder exists or has been
        /// created.
        /// </summary>
        public static bool Valid { get; private set; }
        public static long PreswapSize { get; set; }
        public static long PremapSize { get; set; }

        public static string TempPath
        {
            get
            {
                return temp;
            }

            set
            {
                // Normalizing here lets GetTempFileName append a file name directly. A null or
                // empty value throws from NormalizeFolder.
                temp = NormalizeFolder(value);
            }
        }

        #endregion

        /// <summary>
        /// Builds the folder tree under the common application data folder, creating each level
        /// that is missing: Gartalia, then BinaryDOM, then its four subfolders. Each folder is built
        /// from its parent, so the order of the steps matters. Any exception sets Valid to false,
        /// and any later folder fields stay null.
        /// </summary>
        static FileManager()
        {
            filenumber = 1;

            PreswapSize = PRESWAP_SIZE;
            PremapSize = PREMAP_SIZE;

            // Every folder field is stored with a trailing separator so that names can be appended
            // directly. For example, "C:\ProgramData" becomes "C:\ProgramData\Gartalia" and then
            // "C:\ProgramData\Gartalia\".
            root = NormalizeFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
            root = root + s_root1;

            try
            {
                if (!System.IO.Directory.Exists(root))
                {
                    System.IO.Directory.CreateDirectory(root);
                }

                root = NormalizeFolder(root);
                root = root + s_root2;
                if (!System.IO.Directory.Exists(root))
                {
                    System.IO.Directory.CreateDirectory(root);
                }

                root = NormalizeFolder(root);
                binschemas = root + s_binschemas;
                if (!System.IO.Directory.Exists(binschemas))
                {
                    System.IO.Directory.CreateDirectory(binschemas);
                }

                binschemas = NormalizeFolder(binschemas);
                textschemas = root + s_textschemas;
                if (!System.IO.Directory.Exists(textschemas))
                {
                    System.IO.Directory.CreateDirectory(textschemas);
                }

                textschemas = NormalizeFolder(textschemas);

                includes = root + s_includes;
                if (!System.IO.Directory.Exists(includes))
                {
                    System.IO.Directory.CreateDirectory(includes);
                }

                includes = NormalizeFolder(includes);
                plugins = root + s_plugins;
                if (!System.IO.Directory.Exists(plugins))
                {
                    System.IO.Directory.CreateDirectory(plugins);
                }

                plugins = NormalizeFolder(plugins);
                // The temp path is read only after all folders succeed, so a failure earlier in
                // the block also leaves temp unset.
                temp = System.IO.Path.GetTempPath();
                temp = NormalizeFolder(temp);
                Valid = true;

            }
            catch (System.Exception)
            {
                Valid = false;
            }

        }

        #region Public methods

        /// <summary>
        /// Appends the platform directory separator unless the string already ends with it. For
        /// example, "C:\Data" becomes "C:\Data\", and "C:\Data\" is returned unchanged. It reads
        /// the last character, so null or empty input throws.
        /// </summary>
        internal static string NormalizeFolder(string fld)
        {
            string s = fld;
            if (s[s.Length - 1] != System.IO.Path.DirectorySeparatorChar)
            {
                s = s + System.IO.Path.DirectorySeparatorChar.ToString();
            }
            return s;
        }

        /// <summary>
        /// Inverse of NormalizeFolder: strips one trailing separator, so "C:\Data\" becomes
        /// "C:\Data". Only one character is removed, and empty input throws.
        /// </summary>
        internal static string DenormalizeFolder(string fld)
        {
            string s = fld;
            if (s[s.Length - 1] == System.IO.Path.DirectorySeparatorChar)
            {
                s = s.Remove(s.Length - 1);
            }

            return s;
        }

        /// <summary>
        /// Joins the stored folder for loc with name by concatenation, which works because stored
        /// folders end with a separator. For example, LOC_PLUGINS with "a.dll" gives the plugins
        /// folder followed by "a.dll". Returns an empty string while Valid is false, and name
        /// itself is not checked.
        /// </summary>
        public static string GetFileName(FileLocation loc, string name)
        {
            string ret = string.Empty;

            if (Valid)
            {
                switch (loc)
                {
                    case FileLocation.LOC_ROOT:
                        ret = root;
                        break;
                    case FileLocation.LOC_BINSCHEMAS:
                        ret = binschemas;
                        break;
                    case FileLocation.LOC_TEXTSCHEMAS:
                        ret = textschemas;
                        break;
                    case FileLocation.LOC_INCLUDES:
                        ret = includes;
                        break;
                    case FileLocation.LOC_PLUGINS:
                        ret = plugins;
                        break;
                }

                ret = ret + name;
            }

            return ret;
        }

        /// <summary>
        /// Returns the folder for loc without its trailing separator, which suits callers that join
        /// paths themselves. Returns an empty string while Valid is false.
        /// </summary>
        public static string GetFolder(FileLocation loc)
        {
            string ret = string.Empty;

            if (Valid)
            {
                switch (loc)
                {
                    case FileLocation.LOC_ROOT:
                        ret = root;
                        break;
                    case FileLocation.LOC_BINSCHEMAS:
                        ret = binschemas;
                        break;
                    case FileLocation.LOC_TEXTSCHEMAS:
                        ret = textschemas;
                        break;
                    case FileLocation.LOC_INCLUDES:
                        ret = includes;
                        break;
                    case FileLocation.LOC_PLUGINS:
                        ret = plugins;
                        break;
                }

                return DenormalizeFolder(ret);
            }

            return ret;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Tries the names bdom1.tmp, bdom2.tmp and so on in the temp folder and returns the first
        /// that does not exist. The counter is not advanced past the returned name, so the caller
        /// must create that file before calling again or it gets the same name. For example, if
        /// only bdom1.tmp exists, the call returns bdom2.tmp and leaves the counter at 2.
        /// </summary>
        internal static string GetTempFileName()
        {
            while (true)
            {
                string name = temp + string.Format("bdom{0}.tmp", filenumber);
                if (!System.IO.File.Exists(name))
                {
                    return name;
                }

                filenumber++;
            }
        }

        #endregion
    }
}
