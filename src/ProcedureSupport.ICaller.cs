using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    public partial class ProcedureSupport
    {
        /// <summary>
        /// Represents a calling program. Generated programs implement it; the Activation Manager receives it in GetInstance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public interface ICaller
        {
        }
    }
}
