// Stand-in for DataGate client types that the runtime only names (CYRIVO.DataGate.Client). The maker's library cannot be had.
namespace CYRIVO.DataGate.Client
{
    /// <summary>A called IBM i program, as data structures pass parameters to it.</summary>
    public class As400Program { }

    /// <summary>A system data area, as data structures read and write it.</summary>
    public interface IDataArea { }
}
