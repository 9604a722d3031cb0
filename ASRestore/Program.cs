/*
 * Connects to the Analysis Services server named by the first argument and restores the backup
 * file named by the second, printing a usage line or any exception message instead.
 */
using System;

using Microsoft.AnalysisServices;

namespace ASRestore
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args.Length != 2)
                {
                    Console.WriteLine("Usage: ASRestore <servername> <backupfilename>");
                    return;
                }

                var server = new Server();
                server.Connect(args[0]);
                // This is reached only if Connect did not throw.
                server.Restore(args[1]);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception occurred:" + exc.Message);
            }
        }
    }
}
