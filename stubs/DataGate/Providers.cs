// Stand-in for the DataGate providers (CYRIVO.DataGate.Providers): source profiles and the database name
// registry. The maker's library cannot be had; the registry lives for the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using CYRIVO.DataGate.Common;

namespace CYRIVO.DataGate.Providers
{
    public enum SslOptions { None = 0, Ssl }

    [Flags]
    public enum OpenOptions { None = 0, DoNotStart = 1, StartIfUnlimitedUser = 2 }

    public enum OpenAccessDspF { Unspecified = 0, Create, Replace }

    public class UserPasswordCredential
    {
        public string User { get; set; }
        public SecureString Password { get; set; }
    }

    /// <summary>The settings of a database connection.</summary>
    public class SourceProfile : IDisposable
    {
        public string PlatformAttribute { get; set; }
        public string Server { get; set; }
        public string Label { get; set; }
        public byte PoolingTimeout { get; set; }
        public int Port { get; set; }
        public IEnumerable<string> InitialLibraryList { get; set; } = new string[0];
        public string Text { get; set; }
        public SslOptions SslOptions { get; set; }
        public string SslCertificateName { get; set; }
        public UserPasswordCredential Credential { get; set; } = new UserPasswordCredential();

        public string Password
        {
            set
            {
                SecureString secure = new SecureString();
                foreach (char c in value ?? "") secure.AppendChar(c);
                Credential.Password = secure;
            }
        }

        internal SourceProfile Copy()
        {
            SourceProfile copy = (SourceProfile)MemberwiseClone();
            copy.InitialLibraryList = InitialLibraryList?.ToArray();
            copy.Credential = new UserPasswordCredential { User = Credential?.User, Password = Credential?.Password?.Copy() };
            return copy;
        }

        public void Dispose() { }
    }

    /// <summary>Keeps a copy of a SourceProfile; GetNew hands out a fresh copy.</summary>
    public class UserSerializedSourceProfile
    {
        private readonly SourceProfile saved;

        public UserSerializedSourceProfile(SourceProfile sp)
        {
            saved = sp.Copy();
        }

        public SourceProfile GetNew()
        {
            return saved.Copy();
        }

        /// <summary>Two profiles are the same system when they name the same server.</summary>
        public static bool operator ==(UserSerializedSourceProfile a, UserSerializedSourceProfile b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && string.Equals(a.saved.Server ?? "", b.saved.Server ?? "", StringComparison.OrdinalIgnoreCase));
        }

        public static bool operator !=(UserSerializedSourceProfile a, UserSerializedSourceProfile b) { return !(a == b); }

        public override bool Equals(object obj) { return this == obj as UserSerializedSourceProfile; }

        public override int GetHashCode() { return StringComparer.OrdinalIgnoreCase.GetHashCode(saved.Server ?? ""); }
    }

    /// <summary>The process-wide registry of database names.</summary>
    public static class DatabaseName
    {
        private static readonly Dictionary<string, SourceProfile> names = new Dictionary<string, SourceProfile>(StringComparer.OrdinalIgnoreCase);

        public static SourceProfile ToSourceProfile(string name)
        {
            lock (names)
            {
                if (name == null || !names.TryGetValue(name, out SourceProfile sp))
                    throw new dgException(dgErrorNumber.NoTCPHostNameFromDatabaseName, "No database is registered under the name " + name);
                return sp.Copy();
            }
        }

        public static SourceProfile Register(SourceProfile sp, string name)
        {
            lock (names)
                names[name] = sp.Copy();
            return sp.Copy();
        }

        public static void Unregister(string name)
        {
            lock (names)
                names.Remove(name);
        }

        public static string[] GetNames(bool publicDBs)
        {
            lock (names)
                return names.Keys.Where(n => n.StartsWith("*Public/", StringComparison.OrdinalIgnoreCase) == publicDBs).ToArray();
        }
    }
}
