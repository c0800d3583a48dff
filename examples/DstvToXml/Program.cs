// Example: converts the DSTV file named on the command line to DSTV-XML.
//   DstvToXml.exe part.nc1 [part.xml]
using System;
using System.IO;

namespace DstvToXml
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DstvToXml <file.nc1> [<file.xml>]");
                return 2;
            }

            var converter = new DSTVXML.DSTVXML();
            // CreateDSTVXML runs only after LoadFile succeeds; if either returns false, the exit
            // code is 1.
            if (!converter.LoadFile(args[0]) || !converter.CreateDSTVXML())
            {
                Console.Error.WriteLine("cannot convert " + args[0]);
                return 1;
            }

            // Without a second argument the output is placed next to the input with its extension
            // changed, so part.nc1 gives part.xml.
            string output = args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], ".xml");
            converter.XML.Save(output);
            Console.WriteLine(output);
            // A zero exit code follows only a successful save, since an exception from Save ends
            // the program before this line.
            return 0;
        }
    }
}
