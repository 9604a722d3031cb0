/*
 * Connects to an Analysis Services server and processes one cube or dimension in a named database.
 * Main checks for exactly five arguments and builds an instance, whose constructor opens the
 * connection. Only if that succeeded does Main pass the parsed numeric codes and names to
 * ProcessObject. ProcessObject turns the process code into a ProcessType and hands off to
 * ProcessCube or ProcessDimension, which walk the server's databases and run Process on each
 * object whose name matches. The connection lives in myServer from construction until the
 * finalizer disconnects it.
 */
using Microsoft.AnalysisServices;

namespace ProcessASObjects
{
    class ProcessASObjects
    {
       

        /// <summary>
        /// Connection shared by every processing method; created in the constructor and
        /// disconnected in the finalizer.
        /// </summary>
        Server myServer = null;
        /// <summary>
        /// Set only by the constructor; Main reads it through isServerConnected before any
        /// processing starts.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// This method takes the serverName, objectType,processType,
        /// DBName and ObjectName s arguments:
        /// Process the requested object.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Any other argument count prints usage and exits without connecting.
            if (5 != args.Length)
            {
                System.Console.WriteLine(
                    "ProcessASObjects <serverName> <1 for Cube/2 for Dimension> <ProcessType = 1 for Full /2 for Inc /3 for Update /4 for UnProcess> <databaseName> <objectName>");
            }
            else
            {
                ProcessASObjects processASObjects = new ProcessASObjects(args[0]);
                if (processASObjects.isServerConnected())
                {
                    // int.Parse throws FormatException on a non-numeric code, and nothing here
                    // catches it. The bool result is discarded, so the process exit code does not
                    // reflect success or failure.
                    processASObjects.ProcessObject(int.Parse(args[1]), int.Parse(args[2]), args[3], args[4]);
                }
            }
        }

        /// <summary>
        /// Constructor
        /// This method connects to the desired server
        /// </summary>
        /// <param name="serverName"></param>
        public ProcessASObjects(string serverName)
        {
            // Created before the try so that myServer is not null afterward even when Connect
            // fails; the finalizer depends on that.
            myServer = new Server();
            try
            {
                myServer.Connect(serverName);
                isConnected = true;
            }
            catch (System.Exception ex)
            {
                // A connection failure shows only through this flag and the console message,
                // because the constructor does not rethrow.
                isConnected = false;
                System.Console.WriteLine("Error while connecting to the server:" + ex.Message);
            }
        }

        /// <summary>
        /// This method returns the bool varialble of isConnected.
        /// </summary>
        /// <returns></returns>
        private bool isServerConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// This method calls the relevant Method based on the objectType.
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="processType"></param>
        /// <param name="dbName"></param>
        /// <param name="objectName"></param>
        /// <returns></returns>
        private bool ProcessObject(int objectType, int processType, string dbName, string objectName)
        {
            // Codes outside 1 to 4 leave this default; for example, processType 7 processes with
            // ProcessDefault.
            ProcessType pType = ProcessType.ProcessDefault;

            switch (processType)
            {
                case 1:
                    pType = ProcessType.ProcessFull;
                    break;
                case 2:
                    // Code 2 maps to ProcessAdd.
                    pType = ProcessType.ProcessAdd;
                    break;
                case 3:
                    pType = ProcessType.ProcessUpdate;
                    break;
                case 4:
                    // Code 4 maps to ProcessClear.
                    pType = ProcessType.ProcessClear;
                    break;
            }
            switch (objectType)
            {
                case 1:
                    return ProcessCube(dbName, objectName, pType);

                case 2:
                    return ProcessDimension(dbName, objectName, pType);
            }
            // An objectType other than 1 or 2 reaches here, processes nothing and still returns
            // true.
            return true;
        }

        /// <summary>
        /// This method Processes the requested Dimesion in the requested database.
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="DimName"></param>
        /// <param name="pType"></param>
        /// <returns></returns>
        private bool ProcessDimension(string dbName, string DimName, ProcessType pType)
        {
            // Stays false unless a name matches, which lets the method tell "not found" apart from
            // an error.
            bool processed = false;
            try
            {
                foreach (Database svrDb in myServer.Databases)
                {
                    // String.Equals is ordinal and case-sensitive, so "Sales" does not match
                    // "sales".
                    if (svrDb.Name.Equals(dbName))
                    {
                        // The loops do not stop at the first match, so every matching dimension in
                        // every matching database is processed.
                        foreach (Dimension svrDim in svrDb.Dimensions)
                        {
                            if (svrDim.Name.Equals(DimName))
                            {
                                svrDim.Process(pType);
                                processed = true;
                                System.Console.WriteLine("Object {0} Successfully processed", DimName);
                                System.Console.WriteLine("Last processed time is {0}", svrDim.LastProcessed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Prints the full exception text, stack trace included, appended to the name. The
                // first failure ends the walk and returns false, even if earlier matches were
                // already processed.
                System.Console.WriteLine("Error while processing {0}", DimName + ex);
                return false;
            }
            // Reached only when no exception was thrown during the walk.
            if (!processed)
            {
                System.Console.WriteLine("Object {0} not found in database {1}", DimName, dbName);
                return false;
            }
            System.Console.WriteLine("Successfully processed the object");

            return true;
        }

        /// <summary>
        /// This method Processes the requested object in the requested database.
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="CubeName"></param>
        /// <param name="pType"></param>
        /// <returns></returns>
        private bool ProcessCube(string dbName, string CubeName, ProcessType pType)
        {
            bool processed = false;
            try
            {
                foreach (Database svrDb in myServer.Databases)
                {
                    if (svrDb.Name.Equals(dbName))
                    {
                        // Same search as ProcessDimension, but over the database's cubes.
                        foreach (Cube svrCube in svrDb.Cubes)
                        {
                            if (svrCube.Name.Equals(CubeName))
                            {
                                svrCube.Process(pType);
                                processed = true;
                                System.Console.WriteLine("Successfully processed the object");
                                System.Console.WriteLine(svrCube.LastProcessed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Unlike ProcessDimension, only the exception message is appended to the name.
                System.Console.WriteLine("Error while processing {0}", CubeName + ex.Message);
                return false;
            }
            if (!processed)
            {
                System.Console.WriteLine("Object {0} not found in database {1}", CubeName, dbName);
                return false;
            }
            // No closing summary line is printed here, unlike in ProcessDimension.
            return true;
        }

        /// <summary>
        /// Destructor
        /// This method disconnects from the parent server.
        /// </summary>
        ~ProcessASObjects()
        {
            // Runs when the garbage collector finalizes the instance. Exceptions are caught
            // because one escaping a finalizer terminates the process.
            try
            {
                // Skips Disconnect when Connect failed in the constructor.
                if (myServer.Connected == true)
                    myServer.Disconnect();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception occurred while disconnecting from server" + ex.Message);
            }
        }


    }
}
