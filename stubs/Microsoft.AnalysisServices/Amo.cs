// Stand-in for AMO (Microsoft.AnalysisServices), not the real library: no Analysis Services
// server is reached. A server is the folder of its name under AMO_SERVERS (the current folder
// when unset) and each database one XML file there. Processing only stamps the time.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.AnalysisServices
{
    public class AmoException : Exception
    {
        public AmoException(string message) : base(message)
        {
        }

        internal static string Existing(string file)
        {
            if (!File.Exists(file))
            {
                throw new AmoException("The file " + file + " was not found.");
            }
            return file;
        }
    }

    public enum ProcessType { ProcessDefault, ProcessFull, ProcessAdd, ProcessUpdate, ProcessClear }

    public enum PermissionSet { Safe, ExternalAccess, Unrestricted }

    public enum ImpersonationMode { Default, ImpersonateAnonymous, ImpersonateCurrentUser, ImpersonateServiceAccount }

    public class ImpersonationInfo
    {
        public ImpersonationMode ImpersonationMode { get; set; }
    }

    public class Server
    {
        private string folder;

        public DatabaseCollection Databases { get; private set; }

        public bool Connected
        {
            get { return folder != null; }
        }

        /// <summary>
        /// The name is used as a folder under AMO_SERVERS, whereas the real Server.Connect takes a
        /// connection string naming the data source; a missing folder throws here.
        /// </summary>
        public void Connect(string name)
        {
            string path = Path.Combine(Environment.GetEnvironmentVariable("AMO_SERVERS") ?? ".", name);
            if (!Directory.Exists(path))
            {
                throw new AmoException("The server " + name + " was not found at " + Path.GetFullPath(path) + ".");
            }
            folder = path;
            Databases = new DatabaseCollection();
            foreach (string file in Directory.GetFiles(path, "*.xml"))
            {
                Databases.Add(new Database(XElement.Load(file), path));
            }
        }

        public void Disconnect()
        {
            folder = null;
        }

        public void Restore(string file)
        {
            Database db = new Database(XElement.Load(AmoException.Existing(Path.Combine(folder, file))), folder);
            if (Databases.FindByName(db.Name) != null)
            {
                throw new AmoException("The database " + db.Name + " already exists on the server.");
            }
            Databases.Add(db);
            db.Save();
        }
    }

    public class DatabaseCollection : List<Database>
    {
        public Database FindByName(string name)
        {
            return Find(db => db.Name == name);
        }

        public Database GetByName(string name)
        {
            Database db = FindByName(name);
            if (db == null)
            {
                throw new AmoException("The database " + name + " was not found on the server.");
            }
            return db;
        }
    }

    public class Database
    {
        private string folder;

        internal Database(XElement xml, string folder)
        {
            this.folder = folder;
            Name = (string)xml.Attribute("Name");
            Cubes = new List<Cube>();
            Dimensions = new List<Dimension>();
            Assemblies = new AssemblyCollection(this);
            foreach (XElement e in xml.Elements("Cube"))
            {
                Cubes.Add(new Cube(e, this));
            }
            foreach (XElement e in xml.Elements("Dimension"))
            {
                Dimensions.Add(new Dimension(e, this));
            }
            foreach (XElement e in xml.Elements("Assembly"))
            {
                Assemblies.Add(new ClrAssembly(e));
            }
        }

        public string Name { get; private set; }

        public List<Cube> Cubes { get; private set; }

        public List<Dimension> Dimensions { get; private set; }

        public AssemblyCollection Assemblies { get; private set; }

        public void Backup(string file)
        {
            Backup(file, false);
        }

        /// <summary>
        /// The backup is the database's XML written into the server folder, not the binary backup
        /// format a real Analysis Services server produces.
        /// </summary>
        public void Backup(string file, bool allowOverwrite)
        {
            string path = Path.Combine(folder, file);
            if (!allowOverwrite && File.Exists(path))
            {
                throw new AmoException("The backup file " + path + " already exists.");
            }
            ToXml().Save(path);
        }

        internal void Save()
        {
            ToXml().Save(Path.Combine(folder, Name + ".xml"));
        }

        private XElement ToXml()
        {
            XElement xml = new XElement("Database", new XAttribute("Name", Name));
            foreach (Cube cube in Cubes)
            {
                xml.Add(cube.ToXml());
            }
            foreach (Dimension dim in Dimensions)
            {
                xml.Add(dim.ToXml());
            }
            foreach (ClrAssembly assembly in Assemblies)
            {
                xml.Add(assembly.ToXml());
            }
            return xml;
        }
    }

    public abstract class ProcessableObject
    {
        private Database parent;

        internal ProcessableObject(XElement xml, Database parent)
        {
            this.parent = parent;
            Name = (string)xml.Attribute("Name");
            LastProcessed = (DateTime?)xml.Attribute("LastProcessed") ?? DateTime.MinValue;
        }

        public string Name { get; private set; }

        public DateTime LastProcessed { get; private set; }

        public void Process(ProcessType type)
        {
            LastProcessed = type == ProcessType.ProcessClear ? DateTime.MinValue : DateTime.Now;
            parent.Save();
        }

        internal XElement ToXml()
        {
            return new XElement(GetType().Name, new XAttribute("Name", Name), new XAttribute("LastProcessed", LastProcessed));
        }
    }

    public class Cube : ProcessableObject
    {
        internal Cube(XElement xml, Database parent) : base(xml, parent)
        {
        }
    }

    public class Dimension : ProcessableObject
    {
        internal Dimension(XElement xml, Database parent) : base(xml, parent)
        {
        }
    }

    public class AssemblyCollection : Collection<ClrAssembly>
    {
        private Database parent;

        internal AssemblyCollection(Database parent)
        {
            this.parent = parent;
        }

        protected override void InsertItem(int index, ClrAssembly item)
        {
            item.Parent = parent;
            base.InsertItem(index, item);
        }
    }

    public class ClrAssembly
    {
        private string name;
        private string id;
        private byte[] contents;
        internal Database Parent;

        public ClrAssembly(string name, string id)
        {
            this.name = name;
            this.id = id;
        }

        internal ClrAssembly(XElement xml) : this((string)xml.Attribute("Name"), (string)xml.Attribute("ID"))
        {
            PermissionSet = (PermissionSet)Enum.Parse(typeof(PermissionSet), (string)xml.Attribute("PermissionSet"));
            ImpersonationInfo = new ImpersonationInfo();
            ImpersonationInfo.ImpersonationMode = (ImpersonationMode)Enum.Parse(typeof(ImpersonationMode), (string)xml.Attribute("ImpersonationMode"));
            contents = Convert.FromBase64String(xml.Value);
        }

        public PermissionSet PermissionSet { get; set; }

        public ImpersonationInfo ImpersonationInfo { get; set; }

        /// <summary>
        /// loadDependencies is ignored and only the given file's bytes are read, unlike the real
        /// LoadFiles, which also loads referenced assemblies when it is true.
        /// </summary>
        public void LoadFiles(string path, bool loadDependencies)
        {
            contents = File.ReadAllBytes(AmoException.Existing(path));
        }

        public void Update()
        {
            Parent.Save();
        }

        internal XElement ToXml()
        {
            return new XElement("Assembly", new XAttribute("Name", name), new XAttribute("ID", id),
                new XAttribute("PermissionSet", PermissionSet),
                new XAttribute("ImpersonationMode", ImpersonationInfo.ImpersonationMode),
                Convert.ToBase64String(contents));
        }
    }
}
