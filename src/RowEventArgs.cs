/*
 * Event arguments that name the record format whose row was added or inserted, with the row's
 * index for an insert; the constructor sets them once into read-only fields.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class RowAddedEventArgs : EventArgs
  {
    public readonly string FormatName;

    public RowAddedEventArgs(string formatName)
    {
      FormatName = formatName;
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class RowInsertedEventArgs : EventArgs
  {
    public readonly string FormatName;
    public readonly int Index;

    public RowInsertedEventArgs(string formatName, int index)
    {
      FormatName = formatName;
      Index = index;
    }
  }
}
