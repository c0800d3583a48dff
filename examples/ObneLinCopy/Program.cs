using System;
using ObneLin;

// Reads a steel connection file and writes it back to a second file.
// Usage: ObneLinCopy.exe connection.txt copy.txt
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: ObneLinCopy <connection file> <output file>");
            return 2;
        }
        try
        {
            StruCntFile file = new StruCntFile();
            file.Import(args[0]);
            file.Export(args[1]);
            Console.WriteLine("{0} records, design code {1}, written to {2}",
                file.FileRecords.Count, file.Header.DatType, args[1]);
            return 0;
        }
        catch (ExceptionSolraVel e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
