using System;
using System.Collections.Generic;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
  /// <summary>
  /// Interface for Reading and Writing a display file 
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public interface IDisplayFile
  {
    /// <summary>
    /// Paired with Open; the interface itself does not enforce their call order.
    /// </summary>
    void Close();

    void Open();

    void Read(Char[] indicators);

    void Read();

    void Update();

    void Write();

    void ClearSubfile(string subfileName);

    void DeactivateFormats(string formatNames, string excludeFormatChildren);

    void DisplaySubfileRecords(string subfileName);

    void InitMessageSubfile(string subfileName, string programQ, char[] optionIndicators);

    byte FeedbackAID { get; set; }

    short FeedbackCursor { get; set; } //absolute row-col position

    short FeedbackActiveWindowCursor { get; set; } //for cursor position on sub-window (or if on main window, same as absolute)

    string FeedbackField { get; set; }

    /// <summary>
    /// Read-only, unlike the AID, cursor and field feedback properties above.
    /// </summary>
    short FeedbackFlags { get; } 

    short FeedbackLowestSubfile { get; }

    /// <summary>
    /// Rows are tracked per format name and read and written through this pair.
    /// </summary>
    int GetCurrentRow(string formatName);

    void SetCurrentRow(string formatName, int row);

    string LastFormatName { get; set; }

    bool DisplayErrorMessages { get; }

    bool IsActive(string formatName);

    void SetActive(string formatName);

    /// <summary>
    /// The setter swaps the whole map, not single entries.
    /// </summary>
    Dictionary<string, List<short>> ResetKeyIndicators { get; set; }
  }
}
