using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Ionic.Zip;

namespace AZipWrapper
{
    public class ZipWrapper
    {
        /// <summary>
        /// Appends every file path under directoryName, recursing depth-first into subdirectories.
        /// </summary>
        private static void buildFileList(ArrayList fileList, string directoryName)
        {
            string[] files = Directory.GetFiles(directoryName);
            fileList.AddRange(files);

            string[] subDirectories = Directory.GetDirectories(directoryName);
            foreach (string subDirectory in subDirectories)
                buildFileList(fileList, subDirectory);
        }

        public static void ZipDirectory(string zipFileName, string srcDirectory)
        {
            string currentPath = Directory.GetCurrentDirectory();

            try
            {
                // Entries are added by names relative to srcDirectory, which only resolve while it
                // is the current directory; the finally block restores the caller's directory even
                // if saving throws. Both paths are made full first, so relative ones keep meaning
                // what they meant to the caller.
                zipFileName = Path.GetFullPath(zipFileName);
                srcDirectory = Path.GetFullPath(srcDirectory);
                Directory.SetCurrentDirectory(srcDirectory);
                using (ZipFile zip = new ZipFile(zipFileName))
                {
                    foreach (string file in Directory.GetFiles(srcDirectory))
                        zip.AddFile(Path.GetFileName(file));

                    // Only top-level files and directories are listed here; AddDirectory brings in
                    // each subfolder's contents under the subfolder's own name.
                    foreach (string dir in Directory.GetDirectories(srcDirectory))
                        zip.AddDirectory(Path.GetFileName(dir), Path.GetFileName(dir));

                    zip.Save();
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(currentPath);
            }
        }

        /// <summary>
        /// Unzips a zip file to a specified directory
        /// </summary>
        public static void UnzipDirectory(string dstDirectory, string zipFileName)
        {
            using (ZipFile zip = new ZipFile(zipFileName))
            {
                // Every entry is checked before ExtractAll runs, so one escaping entry aborts the
                // unzip before any file is written.
                foreach (ZipEntry zipEntry in zip)
                    checkEntryPath(dstDirectory, zipEntry.FileName);

                zip.ExtractAll(dstDirectory, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        private static void checkEntryPath(string dstDirectory, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(dstDirectory) ? "." : dstDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Entry names use '/' separators; converting them lets GetFullPath collapse "..", so
            // an entry like "../x" resolves to a path beside basePath and fails the prefix test
            // below.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName.Replace('/', Path.DirectorySeparatorChar)))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Appending the separator before the prefix test keeps a sibling such as "out2" from
            // passing for base "out"; an entry resolving to the base itself is allowed.
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry '" + entryName + "' would be extracted outside of the destination directory.");
        }

        /// <summary>
        /// Returns the names of all the entries in the zip file
        /// </summary>
        public static string[] ListFiles( string zipFileName )
        {
            using( ZipFile zip = new ZipFile( zipFileName ) )
            {
                List<string> names = new List<string>();
                foreach( ZipEntry zipEntry in zip )
                {
                    // Names are returned with '\' separators, so "a/b.txt" is listed as "a\b.txt".
                    names.Add( zipEntry.FileName.Replace( '/', '\\' ) );
                }

                return names.ToArray();
            }
        }

        /// <summary>
        /// Unzips a single file from a zip file
        /// </summary>
        /// <param name="targetFileNameInArchive">Relative file name in the named archive</param>
        /// <param name="targetFileNameInFileSystem">File to write when unzipping</param>
        /// <param name="zipFileName">Zip file to unzip from</param>
        public static void UnzipSingleFile( string targetFileNameInArchive, string targetFileNameInFileSystem, string zipFileName )
        {
            using( ZipFile zip = new ZipFile( zipFileName ) )
            {
                // CreateNew throws if the target file already exists, so an existing file is never
                // overwritten.
                using( Stream zipstream = new FileStream( targetFileNameInFileSystem, FileMode.CreateNew, FileAccess.Write ) )
                {
                    zip[ targetFileNameInArchive ].Extract( zipstream );
                }
            }
        }
    }
}
