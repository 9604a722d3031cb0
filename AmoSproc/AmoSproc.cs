/*
 * Backs up a named Analysis Services database on the local server to an .abf file through AMO,
 * disconnecting afterwards.
 */
namespace AmoSproc
{
    using System;
    using Microsoft.AnalysisServices;

    public class AmoSproc
    {
        public AmoSproc()
        {
        }

        /// <summary>
        /// Returns true once the backup call completes, and false if no database matches or an
        /// AmoException is caught.
        /// </summary>
        public static bool Backup(
            string sDatabaseName,
            string backupFileName)
        {
            Server svr = null;
            bool backupSucceeded = false;

            try
            {
                svr = new Server();
                svr.Connect("localhost");

                // With zero databases the loop never runs and the method returns false.
                for (int i = 0; i < svr.Databases.Count; i++)
                {
                    Database db = svr.Databases.FindByName(sDatabaseName);
                    if (db != null)
                    {
                        // Passing "Sales" writes "Sales.abf".
                        db.Backup(backupFileName + ".abf");
                        return true;
                    }
                }
            }
            catch (AmoException ao)
            {
                Console.WriteLine(ao.Message);
            }
            finally
            {
                // Runs on every exit, including the early return.
                if (svr != null && svr.Connected)
                    svr.Disconnect();
            }
            return backupSucceeded;
        }
    }
}
