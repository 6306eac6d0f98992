/*
 * Command-line tool that opens the archive named by the first argument, then either prints its
 * title and every entry with its size (one argument) or extracts one entry to a destination path
 * (three arguments). A bad argument count, a missing archive or a missing entry prints a message
 * and returns 1, and success returns 0.
 */
using System;
using System.IO;
using libPAKfile;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3)
            {
                Console.WriteLine("Usage: dotnet run --project example -- ARCHIVE [ENTRY DEST]");
                return 1;
            }
            PAKfile pak;
            try
            {
                pak = new PAKfile(args[0]);
            }
            catch (FileNotFoundException e)
            {
                Console.WriteLine(e.Message + " " + e.FileName);
                return 1;
            }
            if (args.Length == 1)
            {
                Console.WriteLine(pak.ArchiveFileTitle);
                foreach (string name in pak.GetFileList())
                {
                    Console.WriteLine(name + " " + pak.GetFileSize(name));
                }
                return 0;
            }
            // Checking first keeps a missing entry away from ExtractFile, which the tests show
            // throws FileNotFoundException, and this exception is not caught here.
            if (!pak.FileExists(args[1]))
            {
                Console.WriteLine(pak.ArchiveFileTitle + " has no entry " + args[1] + ".");
                return 1;
            }
            pak.ExtractFile(args[1], args[2]);
            Console.WriteLine("Wrote " + args[1] + " to " + args[2] + ".");
            return 0;
        }
    }
}
