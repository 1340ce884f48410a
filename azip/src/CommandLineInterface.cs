/*
 * Routes command-line arguments to the zip wrapper: three arguments starting with -d extract, two
 * starting with -l list the entries, any other two compress, and anything else prints usage to
 * standard error.
 */
using System;

namespace azip
{
    class CommandLineInterface
    {
        static void usage()
        {
            Console.Error.WriteLine("azip version 0.4");
            Console.Error.WriteLine("compress/decompress .zip file by DotNetZip");
            Console.Error.WriteLine("");
            Console.Error.WriteLine("directory compression usage:");
            Console.Error.WriteLine("azip ZIP_FILE_NAME TARGET_DIRECTORY");
            Console.Error.WriteLine("directory decompression usage:");
            Console.Error.WriteLine("azip -d ZIP_FILE_NAME TARGET_DIRECTORY");
            Console.Error.WriteLine("listing archive file usage:");
            Console.Error.WriteLine("azip -l ZIP_FILE_NAME");
        }

		[STAThread]
        static void Main(string[] args)
        {
			if (args.Length == 3 && args[0] == "-d") {
				// The target directory (args[2]) is passed first and the archive name (args[1])
				// second.
				AZipWrapper.ZipWrapper.UnzipDirectory(args[2], args[1]);
			} else if (args.Length == 2  && args[0] == "-l") {
				string[] files = AZipWrapper.ZipWrapper.ListFiles(args[1]);
				foreach (string file in files) {
					Console.WriteLine(file);
				}
				Console.WriteLine("contains " + files.Length + " files");
			} else if (args.Length == 2) {
				AZipWrapper.ZipWrapper.ZipDirectory(args[0], args[1]);
			} else {
				usage();
			}
        }
    }
}
