/*
 * Runs the sample programs and stored procedures against AMO classes that keep each server as a
 * folder, and checks their console output and the files they leave. Programs are started by
 * loading their assembly by name and invoking its entry point while Console.Out is redirected.
 * Results are read back through a freshly connected Server, so assertions see the saved XML rather
 * than in-memory objects. Since AMO_SERVERS and Console.Out are process-wide, parallel test runs
 * are switched off.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AnalysisServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    using Microsoft.AnalysisServices.AdomdServer;

    // Each test gets a server localhost, holding database Sales, in a folder of its own under AMO_SERVERS.
    public abstract class ServerTests : IDisposable
    {
        protected string servers = Directory.CreateTempSubdirectory().FullName;
        protected string localhost;

        protected ServerTests()
        {
            // The stub reads this variable on every Connect, so any code the test runs later finds
            // this instance's localhost.
            Environment.SetEnvironmentVariable("AMO_SERVERS", servers);
            localhost = Directory.CreateDirectory(Path.Combine(servers, "localhost")).FullName;
            // The seed has one cube, one dimension and one assembly, the counts the restore test
            // expects on the target server.
            File.WriteAllText(Path.Combine(localhost, "Sales.xml"), "<Database Name=\"Sales\"><Cube Name=\"Sales\" /><Dimension Name=\"Date\" />"
                + "<Assembly Name=\"Helper\" ID=\"Helper\" PermissionSet=\"Safe\" ImpersonationMode=\"Default\">AQI=</Assembly></Database>");
        }

        public void Dispose()
        {
            Directory.Delete(servers, true);
        }

        /// <summary>
        /// Console.Out is put back in finally, so a throwing action leaves later output
        /// unredirected; the exception then propagates and nothing is returned.
        /// </summary>
        protected static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        protected static string Run(string program, params string[] args)
        {
            // The string array is wrapped in an object array so Invoke passes it as the single
            // args parameter instead of spreading its elements.
            return Capture(() => Assembly.Load(program).EntryPoint.Invoke(null, new object[] { args }));
        }

        protected static Database Sales(string server)
        {
            Server svr = new Server();
            svr.Connect(server);
            return svr.Databases.GetByName("Sales");
        }
    }

    public class ProgramTests : ServerTests
    {
        [Fact]
        public void BackupWritesTheDatabaseIntoTheServerFolder()
        {
            Run("ASBackup", "localhost", "Sales");

            // The stub resolves the backup name against the server folder, so the file is looked
            // for inside localhost.
            Assert.Contains("<Cube Name=\"Sales\"", File.ReadAllText(Path.Combine(localhost, "Sales.abf")));
        }

        [Fact]
        public void RestorePutsABackupOntoAnotherServer()
        {
            Run("ASBackup", "localhost", "Sales");
            // The target folder has to exist first, since Connect throws for a server without one.
            Directory.CreateDirectory(Path.Combine(servers, "other"));

            // The path is absolute, so Path.Combine in the stub's Restore drops the server folder
            // and reads it directly.
            Run("ASRestore", "other", Path.Combine(localhost, "Sales.abf"));

            Database db = Sales("other");
            Assert.Equal(new[] { 1, 1, 1 }, new[] { db.Cubes.Count, db.Dimensions.Count, db.Assemblies.Count });
        }

        [Fact]
        public void RegisterAssemblyKeepsItWithItsPermissionSetAndImpersonationMode()
        {
            string assembly = Path.Combine(servers, "SprocAMO.dll");
            File.WriteAllBytes(assembly, new byte[] { 1, 2 });

            Assert.Equal("Registered Assembly", Run("RegisterAssembly", "localhost", assembly, "Sales", "3", "2").Trim());

            // The check reads Sales.xml on disk, where ClrAssembly.ToXml stores an assembly's
            // contents base64-encoded.
            Assert.Contains("<Assembly Name=\"Sproc\" ID=\"Sproc\" PermissionSet=\"Unrestricted\" ImpersonationMode=\"ImpersonateCurrentUser\">AQI=",
                File.ReadAllText(Path.Combine(localhost, "Sales.xml")));
        }

        [Fact]
        public void ProcessPrintsTheLastProcessedTimeThatTheDatabaseKeeps()
        {
            string cube = Run("ProcessASObjects", "localhost", "1", "1", "Sales", "Sales");
            string dimension = Run("ProcessASObjects", "localhost", "2", "3", "Sales", "Date");

            Database db = Sales("localhost");
            Assert.NotEqual(DateTime.MinValue, db.Cubes[0].LastProcessed);
            // The comparison goes through DateTime's default string form, which shows whole
            // seconds, so it holds even if finer precision shifts on the XML round trip.
            Assert.Equal("Successfully processed the object" + Environment.NewLine + db.Cubes[0].LastProcessed + Environment.NewLine, cube);
            Assert.Contains("Last processed time is " + db.Dimensions[0].LastProcessed, dimension);
            Assert.NotEqual(DateTime.MinValue, db.Dimensions[0].LastProcessed);
        }

        [Fact]
        public void ErrorsArePrinted()
        {
            Assert.Equal("", Run("ASBackup", "localhost", "Nope"));
            Assert.False(File.Exists(Path.Combine(localhost, "Nope.abf")));

            Run("ASBackup", "localhost", "Sales");
            // Sales.abf is relative and resolves inside localhost, where Sales still exists, so
            // the stub's Restore throws its already-exists message.
            Assert.StartsWith("Exception occurred:The database Sales already exists", Run("ASRestore", "localhost", "Sales.abf"));

            string assembly = Path.Combine(servers, "Sproc.dll");
            // Sproc.dll has not been written yet, so registration is expected to fail; in the
            // stub, LoadFiles throws for a missing file.
            Assert.StartsWith("Register Assembly failed, ", Run("RegisterAssembly", "localhost", assembly, "Sales", "2", "4"));
            File.WriteAllBytes(assembly, new byte[] { 1 });
            Assert.StartsWith("Usage ...", Run("RegisterAssembly", "localhost", assembly, "Sales", "0", "4"));

            Assert.StartsWith("Error while connecting to the server:", Run("ProcessASObjects", "nowhere", "1", "1", "Sales", "Sales"));
            Assert.Equal("Object Nope not found in database Sales", Run("ProcessASObjects", "localhost", "2", "1", "Sales", "Nope").Trim());
            Assert.Equal("Object Sales not found in database Nope", Run("ProcessASObjects", "localhost", "1", "1", "Nope", "Sales").Trim());
        }
    }

    public class SprocTests : ServerTests
    {
        private static Set MakeSet(params string[] members)
        {
            SetBuilder sb = new SetBuilder();
            foreach (string member in members)
            {
                sb.Add(new Tuple(member));
            }
            return sb.ToSet();
        }

        [Fact]
        public void PartialSumAddsUpToTheStopMember()
        {
            double[] values = { 1, 2, 4, 8 };
            string[] members = { "Q1", "Q2", "Q3", "Q4" };

            // Powers of two make each total show which members were summed: up to Q3 gives 1 + 2 +
            // 4 = 7, and an absent stop member gives all four, 15.
            Assert.Equal(7, PartialSumSproc.PartialSumSproc.PartialSum(values, members, "Q3"));
            Assert.Equal(15, PartialSumSproc.PartialSumSproc.PartialSum(values, members, "Q9"));
        }

        [Fact]
        public void CustomFilterKeepsEveryNthTupleFromTheFirst()
        {
            Set filtered = AdoMdServer.AdoMdServer.CustomFilter(MakeSet("a", "b", "c", "d", "e"), 2);

            // Every second tuple from index 0 keeps indices 0, 2 and 4.
            Assert.Equal(new[] { "a", "c", "e" }, filtered.Tuples.Select(t => t.ToString()));
        }

        [Fact]
        public void TupleCountCountsTheSet()
        {
            Assert.Equal(3, new AdoMdServer.AdoMdServer().TupleCount(MakeSet("a", "b", "c")));
        }

        [Fact]
        public void AmoSprocBackupWritesTheFileOnLocalhost()
        {
            Assert.True(AmoSproc.AmoSproc.Backup("Sales", "copy"));

            Assert.True(File.Exists(Path.Combine(localhost, "copy.abf")));
        }

        [Fact]
        public void AmoSprocBackupReturnsFalseOnFailure()
        {
            // A missing database gives false, and so does a second backup to the same name, which
            // also prints the stub's already-exists message.
            Assert.False(AmoSproc.AmoSproc.Backup("Nope", "copy"));

            AmoSproc.AmoSproc.Backup("Sales", "copy");
            bool result = true;
            string output = Capture(() => result = AmoSproc.AmoSproc.Backup("Sales", "copy"));
            Assert.False(result);
            Assert.Contains("already exists", output);
        }
    }
}
