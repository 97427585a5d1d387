/*
 * Collects the lines of one story dialog from parsed text rows. Each row passed to AddDialogLine
 * must carry this dialog's id, and its commanders, side and text become a DialogLine appended in
 * order.
 */
using System.Collections.Generic;

namespace TorvaTec.Story {
  public class DialogData {
    public int Id = -1;
    public List<DialogLine> DialogLines;

    public const int MAX_DIALOG_COMMANDERS = 5;

    public const int DATA_DIALOG_ID = 0;
    private const int DATA_DIALOG_COMMANDER1 = 1;
    private const int DATA_DIALOG_COMMANDER2 = 2;
    private const int DATA_DIALOG_SIDE = 3;
    private const int DATA_DIALOG_TEXT = 4;

    public class DialogLine {
      public int Commander1 { get; set; }
      public int Commander2 { get; set; }
      public bool SideLeft { get; set; }
      public string Text { get; set; }
    }

    public DialogData(int _id) {
      Id = _id;
      DialogLines = new List<DialogLine>();
    }

    public static int UniqueIdCounter = 0;

    /// <summary>
    /// Columns are id, commander one, commander two, side and text, all trimmed. Only "L" sets
    /// SideLeft, and any other side value means right. A row whose id differs throws, as do
    /// non-numeric ids or commanders and rows with fewer than five columns. The return value is
    /// always this dialog's own id.
    /// </summary>
    public int AddDialogLine(string[] _dialogData) {
      int id = int.Parse(_dialogData[DATA_DIALOG_ID].Trim());
      if (Id != id) {
        throw new System.ApplicationException("dialog line does not belong to this dialog!");
      }

      DialogLine dl = new DialogLine {
        Commander1 = int.Parse(_dialogData[DATA_DIALOG_COMMANDER1].Trim()),
        Commander2 = int.Parse(_dialogData[DATA_DIALOG_COMMANDER2].Trim()),
        SideLeft = (_dialogData[DATA_DIALOG_SIDE].Trim() == "L"),
        Text = _dialogData[DATA_DIALOG_TEXT].Trim()
      };

      DialogLines.Add(dl);

      return Id;
    }
  }
}
