// Stand-in for the DataGate database server: a small record-level database in the process, one store per
// server name (nothing goes over a network). It holds libraries, files (physical and logical), members and
// records with their relative record numbers. The maker's server cannot be had.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CYRIVO.DataGate.Common;

namespace CYRIVO.DataGate.Client
{
    internal class Store
    {
        private static readonly Dictionary<string, Store> servers = new Dictionary<string, Store>(StringComparer.OrdinalIgnoreCase);

        public readonly Dictionary<string, Library> Libraries = new Dictionary<string, Library>(StringComparer.OrdinalIgnoreCase);

        public static Store ForServer(string server)
        {
            lock (servers)
            {
                if (!servers.TryGetValue(server ?? "", out Store store))
                    servers[server ?? ""] = store = new Store();
                return store;
            }
        }

        public static dgException NotFound(string what)
        {
            return new dgException(dgErrorNumber.NoSuchFileObject, what + " not found");
        }

        public Library GetLibrary(string name)
        {
            if (!Libraries.TryGetValue(name ?? "", out Library library))
                throw NotFound("Library " + name);
            return library;
        }

        /// <summary>LIB/FILE, or FILE and *LIBL/FILE through the library list.</summary>
        public FileDef FindFile(string path, IEnumerable<string> libraryList)
        {
            string[] parts = SplitPath(path);
            string name = parts[parts.Length - 1];
            if (parts.Length > 1 && !parts[parts.Length - 2].Equals("*LIBL", StringComparison.OrdinalIgnoreCase))
            {
                if (GetLibrary(parts[parts.Length - 2]).Files.TryGetValue(name, out FileDef file)) return file;
            }
            else
            {
                foreach (string lib in libraryList)
                    if (Libraries.TryGetValue(lib, out Library library) && library.Files.TryGetValue(name, out FileDef file)) return file;
            }
            throw NotFound("File " + path);
        }

        /// <summary>The logical files built over the file.</summary>
        public List<FileDef> LogicalFilesOver(FileDef file)
        {
            return Libraries.Values.SelectMany(l => l.Files.Values).Where(f =>
            {
                try { return f.Logical && f.Base(this) == file; }
                catch (dgException) { return false; }
            }).ToList();
        }

        public static string[] SplitPath(string path)
        {
            return (path ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
        }
    }

    internal class Library
    {
        public string Name;
        public readonly Dictionary<string, FileDef> Files = new Dictionary<string, FileDef>(StringComparer.OrdinalIgnoreCase);
    }

    internal class FieldDef
    {
        public string Name;
        public DataTypes Type;
        public int Length, Precision, Scale, SubType;

        public Type ClrType
        {
            get
            {
                switch (Type)
                {
                    case DataTypes.CHAR: return typeof(string);
                    case DataTypes.INT: return typeof(int);
                    case DataTypes.INDICATOR: return typeof(bool);
                    case DataTypes.BYTES: return typeof(byte[]);
                    case DataTypes.DATE:
                    case DataTypes.TIME:
                    case DataTypes.TIMESTAMP: return typeof(DateTime);
                    default: return typeof(decimal);
                }
            }
        }

        /// <summary>The value a new or initialized record holds: blanks, zeros, the lowest date.</summary>
        public object Default()
        {
            if (Type == DataTypes.CHAR) return new string(' ', Length);
            if (Type == DataTypes.BYTES) return new byte[Length];
            if (ClrType == typeof(DateTime)) return DateTime.MinValue;
            return Activator.CreateInstance(ClrType);
        }

        public object ToStored(object value)
        {
            if (value == null || value == DBNull.Value) return Default();
            if (Type == DataTypes.CHAR)
            {
                string s = Convert.ToString(value, CultureInfo.InvariantCulture);
                return s.Length >= Length ? s.Substring(0, Length) : s.PadRight(Length);
            }
            if (value is byte[] || ClrType == typeof(byte[])) return value;
            return Convert.ChangeType(value, ClrType, CultureInfo.InvariantCulture);
        }

        public string ToText(object value)
        {
            if (value is DateTime d) return d.ToString("yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            if (value is byte[] b) return Convert.ToBase64String(b);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object FromText(string text)
        {
            if (ClrType == typeof(DateTime)) return DateTime.ParseExact(text, "yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            if (ClrType == typeof(byte[])) return Convert.FromBase64String(text);
            return ToStored(text);
        }
    }

    internal class Record
    {
        public object[] Values;
        public FileAdapter LockedBy;
    }

    internal class Member
    {
        public string Name;
        public readonly List<Record> Records = new List<Record>();   // index = RRN - 1; null = deleted
    }

    internal class FileDef
    {
        public Library Library;
        public string Name;
        public bool Logical;
        public string BasePath;
        public string FormatName;
        public string FormatId;
        public bool Unique;
        public List<FieldDef> OwnFields = new List<FieldDef>();
        public List<string> Keys = new List<string>();
        public readonly List<Member> OwnMembers = new List<Member>();

        public string Path { get { return Library.Name + "/" + Name; } }

        public FileDef Base(Store store)
        {
            if (!Logical) return this;
            string[] parts = Store.SplitPath(BasePath);
            return store.FindFile(parts.Length > 1 ? BasePath : Library.Name + "/" + BasePath, new string[0]);
        }

        /// <summary>The record layout: a physical file's own fields; a logical file's base fields.</summary>
        public List<FieldDef> RecordFields(Store store) { return Base(store).OwnFields; }

        /// <summary>The fields of the format: a logical file's listed fields, or all of its base's.</summary>
        public List<FieldDef> Fields(Store store) { return Logical && OwnFields.Count > 0 ? OwnFields : RecordFields(store); }

        public List<Member> Members(Store store) { return Base(store).OwnMembers; }

        public Member GetMember(Store store, string name)
        {
            List<Member> members = Members(store);
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Equals("*FIRST", StringComparison.OrdinalIgnoreCase) || (Logical && same(name, Name)))
            {
                if (members.Count == 0) throw Store.NotFound("Member *FIRST of " + Path);
                return members[0];
            }
            Member member = members.FirstOrDefault(m => same(m.Name, name));
            if (member == null) throw Store.NotFound("Member " + name + " of " + Path);
            return member;
        }

        private static bool same(string a, string b) { return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase); }

        public Record NewRecord(Store store)
        {
            return new Record { Values = RecordFields(store).Select(f => f.Default()).ToArray() };
        }

        #region XML: the stand-in's own plain file description

        public void WriteXml(Store store, XmlWriter writer, XmlOptions options)
        {
            XElement file = new XElement("File", new XAttribute("name", Name), new XAttribute("type", Logical ? "LF" : "PF"), new XAttribute("unique", Unique));
            if (Logical) file.Add(new XAttribute("base", Base(store).Path));
            XElement format = new XElement("Format", new XAttribute("name", FormatName ?? Name));
            if (!string.IsNullOrEmpty(FormatId)) format.Add(new XAttribute("id", FormatId));
            foreach (FieldDef f in OwnFields)
                format.Add(new XElement("Field", new XAttribute("name", f.Name), new XAttribute("type", f.Type), new XAttribute("length", f.Length),
                    new XAttribute("precision", f.Precision), new XAttribute("scale", f.Scale), new XAttribute("subType", f.SubType)));
            file.Add(format);
            foreach (string key in Keys) file.Add(new XElement("Key", new XAttribute("name", key)));
            if (!Logical)
            {
                foreach (Member member in OwnMembers)
                {
                    XElement m = new XElement("Member", new XAttribute("name", member.Name));
                    if ((options & XmlOptions.Data) != 0)
                        foreach (Record record in member.Records.Where(r => r != null))
                            m.Add(new XElement("Record", OwnFields.Select((f, i) => new XElement("Value", new XAttribute("field", f.Name), f.ToText(record.Values[i])))));
                    file.Add(m);
                }
            }
            file.WriteTo(writer);
        }

        public static FileDef ReadXml(Store store, Library library, XmlReader reader, XmlOptions options)
        {
            XElement file = XElement.Load(reader);
            FileDef def = new FileDef
            {
                Library = library,
                Name = (string)file.Attribute("name"),
                Logical = string.Equals((string)file.Attribute("type"), "LF", StringComparison.OrdinalIgnoreCase),
                BasePath = (string)file.Attribute("base"),
                Unique = (bool?)file.Attribute("unique") ?? false
            };
            XElement format = file.Element("Format");
            def.FormatName = (string)format.Attribute("name") ?? def.Name;
            def.FormatId = (string)format.Attribute("id");
            foreach (XElement f in format.Elements("Field"))
                def.OwnFields.Add(new FieldDef
                {
                    Name = (string)f.Attribute("name"),
                    Type = (DataTypes)Enum.Parse(typeof(DataTypes), (string)f.Attribute("type"), true),
                    Length = (int?)f.Attribute("length") ?? 0,
                    Precision = (int?)f.Attribute("precision") ?? 0,
                    Scale = (int?)f.Attribute("scale") ?? 0,
                    SubType = (int?)f.Attribute("subType") ?? 0
                });
            def.Keys.AddRange(file.Elements("Key").Select(k => (string)k.Attribute("name")));
            if (!def.Logical)
            {
                foreach (XElement m in file.Elements("Member"))
                {
                    Member member = new Member { Name = (string)m.Attribute("name") };
                    if ((options & XmlOptions.Data) != 0)
                        foreach (XElement r in m.Elements("Record"))
                        {
                            Record record = def.NewRecord(store);
                            foreach (XElement v in r.Elements("Value"))
                            {
                                int index = def.OwnFields.FindIndex(f => f.Name.Equals((string)v.Attribute("field"), StringComparison.OrdinalIgnoreCase));
                                if (index >= 0) record.Values[index] = def.OwnFields[index].FromText(v.Value);
                            }
                            member.Records.Add(record);
                        }
                    def.OwnMembers.Add(member);
                }
                if (def.OwnMembers.Count == 0) def.OwnMembers.Add(new Member { Name = def.Name });
            }
            return def;
        }

        #endregion
    }
}
