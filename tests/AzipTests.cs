/*
 * These tests run the azip program inside the test process by invoking its assembly's entry point,
 * and they capture what it writes to the console. Some test zips are made by the program from a
 * folder and others are written directly with System.IO.Compression. The tests then list or unpack
 * those zips and check the files left on disk or the captured text. Every relative path resolves
 * against the per-test folder that the constructor makes current and that Dispose restores and
 * deletes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

// ZipWrapper changes the process's current directory, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace azip.Tests
{
    /// <summary>
    /// Each test runs in a new temp folder of its own, made the current directory.
    /// </summary>
    public class AzipTests : IDisposable
    {
        /// <summary>
        /// This is captured during field initialization, before the constructor switches folders,
        /// so Dispose can return to it.
        /// </summary>
        readonly string home = Directory.GetCurrentDirectory();
        /// <summary>
        /// Field initializers run before the constructor body, so this folder exists by the time it
        /// is made current.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("azip").FullName;

        public AzipTests()
        {
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            // The test leaves the folder before deleting it and everything inside it.
            Directory.SetCurrentDirectory(home);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Runs the azip program's Main and returns what it wrote to standard output and error.
        /// </summary>
        static (string Out, string Err) Run(params string[] args)
        {
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            StringWriter output = new StringWriter(), error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                // The args array is wrapped as the single element of an object array so it binds
                // to Main's one parameter. Invoke wraps anything Main throws in a
                // TargetInvocationException.
                Assembly.Load("azip").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing Main from leaving the console redirected
                // for later tests.
                Console.SetOut(oldOut);
                Console.SetError(oldErr);
            }
            return (output.ToString(), error.ToString());
        }

        /// <summary>
        /// Writes a zip whose entries are given as name, content pairs.
        /// </summary>
        static void MakeZip(string zipFileName, params string[] entries)
        {
            // Entries come in pairs, so the array length must be even. A name ending in "/" with
            // empty content, as in the list test, makes a folder entry.
            using (ZipArchive zip = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
                for (int i = 0; i < entries.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entries[i]).Open()))
                        writer.Write(entries[i + 1]);
        }

        [Fact]
        public void PackKeepsSubfoldersAndUnpacksToTheSameTree()
        {
            string[] files = { "a.txt", "sub/b.txt", "sub/deep/c.txt", "other/b.txt" };
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName("src/" + file));
                File.WriteAllText("src/" + file, file);
            }

            // Packing must not leave the current directory changed.
            string before = Directory.GetCurrentDirectory();
            Run("out.zip", "src");
            Assert.Equal(before, Directory.GetCurrentDirectory());
            Run("-d", "out.zip", "dst");

            foreach (string file in files)
                Assert.Equal(file, File.ReadAllText("dst/" + file));
        }

        [Fact]
        public void ListPrintsEachEntryThenTheCount()
        {
            MakeZip("t.zip", "sub/", "", "sub/b.txt", "B", "a.txt", "A");

            var (output, _) = Run("-l", "t.zip");

            // Forward slashes in entry names are expected to print as backslashes, and the folder
            // entry counts toward the three. RemoveEmptyEntries drops the empty piece after the
            // final newline.
            Assert.Equal(new[] { "sub\\", "sub\\b.txt", "a.txt", "contains 3 files" },
                output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void UnzipWritesEveryEntryOverFilesAlreadyThere()
        {
            MakeZip("t.zip", "a.txt", "new", "sub/b.txt", "B");
            Directory.CreateDirectory("dst");
            File.WriteAllText("dst/a.txt", "old");

            Run("-d", "t.zip", "dst");

            Assert.Equal("new", File.ReadAllText("dst/a.txt"));
            Assert.Equal("B", File.ReadAllText("dst/sub/b.txt"));
        }

        // "../dst2/x" starts with the destination's name but lands beside it.
        [Theory]
        [InlineData("../x")]
        [InlineData("../dst2/x")]
        public void UnzipAbortsBeforeAnyFileWhenAnEntryLandsOutside(string escapingEntry)
        {
            // a.txt comes before the escaping entry, so its absence afterwards shows that every
            // entry is checked before anything is written.
            MakeZip("t.zip", "a.txt", "A", escapingEntry, "X");

            var thrown = Assert.Throws<TargetInvocationException>(() => Run("-d", "t.zip", "dst"));

            Assert.IsType<IOException>(thrown.InnerException);
            Assert.False(File.Exists("dst/a.txt"));
            // For example, Path.Combine("dst", "../x") names x beside dst, not inside it.
            Assert.False(File.Exists(Path.Combine("dst", escapingEntry)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("-x a b")]
        public void OtherArgumentsPrintUsageOnErrorOnly(string args)
        {
            // An empty string splits to no arguments, while "-x a b" splits to three.
            var (output, error) = Run(args.Split(' ', StringSplitOptions.RemoveEmptyEntries));

            Assert.Equal("", output);
            Assert.Contains("azip -d ZIP_FILE_NAME TARGET_DIRECTORY", error);
        }

        [Fact]
        public void UnzipSingleFileWritesOneEntryButNeverOverAFile()
        {
            MakeZip("t.zip", "a.txt", "A", "sub/b.txt", "B");

            AZipWrapper.ZipWrapper.UnzipSingleFile("sub/b.txt", "b.txt", "t.zip");
            Assert.Equal("B", File.ReadAllText("b.txt"));

            // b.txt already exists from the first call, and its unchanged content shows the
            // failing call wrote nothing.
            Assert.Throws<IOException>(() => AZipWrapper.ZipWrapper.UnzipSingleFile("a.txt", "b.txt", "t.zip"));
            Assert.Equal("B", File.ReadAllText("b.txt"));
        }
    }
}
