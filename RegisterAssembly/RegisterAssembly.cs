/*
 * Registers a CLR assembly file with an Analysis Services database using AMO, driven by five
 * command-line arguments. It connects to the server and builds an assembly object named after the
 * file. It then maps two numeric codes to an impersonation mode and a permission set, adds the
 * object to the named database and sends it to the server. Any exception raised along the way is
 * caught and reported as one console line.
 */
using System;
using System.IO;
using Microsoft.AnalysisServices;

namespace RegisterAssembly
{
	class RegisterAssembly
	{
		[STAThread]
		static void Main(string[] args)
		{
            //check parameters
            if (args.Length != 5)
            {
                Console.WriteLine("Usage ...");
                Console.WriteLine("RegisterAssembly {server} {assemPath} {database} {PermissionSet(1-ExternalAccess,2-Safe, 3-Unrestricted) " +
                    "{ImpersonationMode (1-Anonymous,2-CurrentUser, 3-ServiceAccount, 4-Default)} ");
                Console.WriteLine("Adds an assembly to database ");
                return;
            }

            string serverName = args[0];

			string assemPath = args[1];

            string databaseName = args[2];
            short impersonateModeIndex = 0;
            short permissionSetIndex = 0;

			try 
			{
				Server server = new Server();
                server.Connect(serverName);

				FileInfo fi = new FileInfo(assemPath);
				// The assembly name is the file name without its extension and with every "AMO"
				// removed, e.g. "C:\lib\SampleAMO.dll" gives "SampleAMO.dll", then "SampleAMO",
				// then "Sample"; it serves as both ID and name below.
				string assemName = fi.Name.Replace(fi.Extension, "");
				assemName = assemName.Replace("AMO", "");

				//now create the assembly
				ClrAssembly assemEntry = new ClrAssembly(assemName, assemName);
				assemEntry.LoadFiles(fi.FullName, true);

                //get parameter values
                impersonateModeIndex = short.Parse(args[4]);
                // A non-numeric code makes short.Parse throw, which lands in the catch block
                // rather than printing usage.
                permissionSetIndex = short.Parse(args[3]);
                // Zero is the only value rejected here; any other code outside the listed cases
                // matches no switch case and leaves that setting untouched.
                if (impersonateModeIndex == 0 || permissionSetIndex == 0)
                {
                    Console.WriteLine("Usage ...");
                    Console.WriteLine("RegisterAssembly {server} {assemPath} {database} {PermissionSet(1-ExternalAccess,2-Safe, 3-Unrestricted) {ImpersonationMode (1-Anonymous, 2-CurrentUser, 3-ServiceAccount, 4-Default)} ");
                    Console.WriteLine("Adds an assembly to database ");
                    return;
                }

                //private security
                assemEntry.ImpersonationInfo = new ImpersonationInfo();
                switch (impersonateModeIndex)
                {
                    case 1: assemEntry.ImpersonationInfo.ImpersonationMode = ImpersonationMode.ImpersonateAnonymous; break;
                    case 2: assemEntry.ImpersonationInfo.ImpersonationMode = ImpersonationMode.ImpersonateCurrentUser; break;
                    case 3: assemEntry.ImpersonationInfo.ImpersonationMode = ImpersonationMode.ImpersonateServiceAccount; break;
                    case 4: assemEntry.ImpersonationInfo.ImpersonationMode = ImpersonationMode.Default; break;
                }

                switch (permissionSetIndex)
                {
                    case 1: assemEntry.PermissionSet = PermissionSet.ExternalAccess; break;
                    case 2: assemEntry.PermissionSet = PermissionSet.Safe; break;
                    case 3: assemEntry.PermissionSet = PermissionSet.Unrestricted; break;
                }

				//add to the database
                Database db = server.Databases.GetByName(databaseName);
                // Adding to the collection changes only the local object model; Update is what
                // writes the new assembly to the server.
                db.Assemblies.Add(assemEntry);
                assemEntry.Update();
                server.Disconnect();

                Console.WriteLine("Registered Assembly");
			}
			catch (Exception e)
			{
                // Source and Message are joined with spaces, so the printed line names both the
                // failing component and the reason.
                Console.WriteLine("Register Assembly failed, " + e.Source + " " + e.Message);
			}
		}
	}
}
