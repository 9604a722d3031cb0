// Does the Analysis Services server's part for the three stored procedures, as MDX would call them.
using System;

namespace SprocHost
{
    using Microsoft.AnalysisServices.AdomdServer;

    class Program
    {
        static void Main(string[] args)
        {
            // Two arguments are required only for the backup at the end, which takes the database
            // name and then the backup file name; the calls before it use fixed sample data.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: SprocHost <databasename> <backupfilename>");
                return;
            }

            double[] values = { 10, 20, 30, 40 };
            string[] members = { "Q1", "Q2", "Q3", "Q4" };
            // With these values the sum up to Q3 is expected to be 10 + 20 + 30 = 60.
            Console.WriteLine("PartialSum up to Q3: " + PartialSumSproc.PartialSumSproc.PartialSum(values, members, "Q3"));

            SetBuilder sb = new SetBuilder();
            foreach (string member in members)
            {
                sb.Add(new Tuple(member));
            }
            Set mdxSet = sb.ToSet();
            // Keeping every second tuple from the first, the filter should leave Q1 and Q3.
            Set filtered = AdoMdServer.AdoMdServer.CustomFilter(mdxSet, 2);
            // string.Join prints each tuple through Tuple.ToString, which here gives the member
            // name.
            Console.WriteLine("CustomFilter every 2nd: " + string.Join(", ", filtered.Tuples));
            Console.WriteLine("TupleCount: " + new AdoMdServer.AdoMdServer().TupleCount(mdxSet));

            Console.WriteLine("Backup: " + AmoSproc.AmoSproc.Backup(args[0], args[1]));
        }
    }
}
