/*
 * Declares delegate types hidden from editor browsing. Three are callbacks that take a format name
 * and an AdgDataSet, one of them also an array of field names. Two handle row-added and
 * row-inserted events with a sender and event arguments.
 */
using System.ComponentModel;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public delegate void PopulateBuffer(string formatName, AdgDataSet dataSet);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public delegate void PopulateBufferWithFields(string formatName, AdgDataSet dataSet, string[] fieldNames);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public delegate void PopulateFields(string formatName, AdgDataSet dataSet);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public delegate void RowAddedEventHandler(object sender, RowAddedEventArgs args);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public delegate void RowInsertedEventHandler(object sender, RowInsertedEventArgs args);
}
