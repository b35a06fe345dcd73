/*
 * Exception reporting an invalid input attempt, naming both the record format and the file in its
 * message.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InvalidInputAttemptException : AvrException {
    public InvalidInputAttemptException(String formatName, String fileName)
      : base("Invalid Input Attempt on format : " + formatName + " on file: " + fileName) {

    }
  }
}
