/*
 * Exception that puts an error type string from a library list change into its message.
 */
namespace CYRIVO.VisualRPG.Runtime {
  public class LibraryListException : AvrException {
    public LibraryListException(string err)
      : base("There was an error of type '" + err + "' while trying to modify the library list.") {
    }
  }
}
