/*
 * Connects to the Analysis Services server named in the first argument and backs up the database
 * named in the second to a file named after it, printing any exception's message instead of
 * throwing.
 */
using System;
using Microsoft.AnalysisServices;

namespace ASBackup
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args.Length != 2)
                {
                    Console.WriteLine("Usage: ASBackup <servername> <databasename>");
                    return;
                }

                Server server = new Server();
                server.Connect(args[0]);

                foreach (Database db in server.Databases)
                {
                    // The comparison is ordinal and case-sensitive, so a name differing only in
                    // case is skipped; with no match nothing is backed up and nothing is printed.
                    if (db.Name.Equals(args[1]))
                    {
                        // The true argument allows an existing backup file of the same name to be
                        // overwritten.
                        db.Backup(args[1] + ".abf", true);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception occurred:" + e.Message);
            }

        }
    }
}
