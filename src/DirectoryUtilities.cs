using System;
using System.Collections.Generic;
using System.IO;

namespace SNIChecker
{
    /// <summary>
    /// Provides utility functionality to scan large directories without consuming large amounts of memory. 
    /// </summary>
    public static class DirectoryUtilities
    {
        /// <summary>
        /// Enumerates the files in the specified directory, optionally enumerating sub directories. 
        /// </summary>
        /// <param name="directoryPath">The path of the directory to scan. </param>
        /// <param name="searchPattern">The search pattern to use when scanning. </param>
        /// <param name="searchOptions">The search options to use.</param>
        /// <returns>A collection of files in the specified directory. </returns>
        public static IEnumerable<string> GetFiles(string directoryPath, string searchPattern, SearchOption searchOptions)
        {
            // The top directory is listed eagerly and sorted case-insensitively, so files come out
            // in a stable order.
            string[] files = Directory.GetFiles(directoryPath, searchPattern, SearchOption.TopDirectoryOnly);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);

            foreach (string file in files)
            {
                yield return file;
            }

            // Also include all files in subdirectories, if requested
            if (searchOptions == SearchOption.AllDirectories)
            {
                string[] subdirs = Directory.GetDirectories(directoryPath);
                // Subdirectories are sorted with the default culture-sensitive comparer, unlike
                // the files above.
                Array.Sort(subdirs);

                foreach (string subDir in subdirs)
                {
                    // Recursion depth follows the directory depth. Each level lists only its own
                    // directory before yielding.
                    foreach (string file in GetFiles(subDir, searchPattern, searchOptions))
                    {
                        yield return file;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the files in the specified directory, without enumerating sub directories. 
        /// </summary>
        /// <param name="directoryName">The path of the directory to scan. </param>
        /// <param name="searchPattern">The search pattern to use when scanning. </param>
        /// <returns>A collection of files in the specified directory.</returns>
        public static IEnumerable<string> GetFiles(string directoryName, string searchPattern)
        {
            return GetFiles(directoryName, searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Enumerates all the files in the specified directory, without sub directories. 
        /// </summary>
        /// <param name="directoryName">The path of the directory to scan. </param>
        /// <returns>A collection of files in the specified directory.</returns>
        public static IEnumerable<string> GetFiles(string directoryName)
        {
            return GetFiles(directoryName, "*");
        }
    }
}
