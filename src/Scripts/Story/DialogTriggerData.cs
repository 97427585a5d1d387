/*
 * Turns one row of trigger text into a dialog id, a state name, two trigger name and value pairs,
 * and a repeat count, all trimmed.
 */
namespace TorvaTec.Story {
  public class DialogTriggerData {
    private const int DATA_TRIGGER_DIALOG_ID = 0;
    private const int DATA_TRIGGER_STATE = 1;
    private const int DATA_TRIGGER_TRIGGER1 = 2;
    private const int DATA_TRIGGER_TRIGGER_VALUE1 = 3;
    private const int DATA_TRIGGER_TRIGGER2 = 4;
    private const int DATA_TRIGGER_TRIGGER_VALUE2 = 5;
    private const int DATA_TRIGGER_REPEAT = 6;

    public int DialogId { get; private set; }

    public string State { get; private set; }

    public string Trigger1 { get; private set; }

    public string TriggerValue1 { get; private set; }

    public string Trigger2 { get; private set; }

    public string TriggerValue2 { get; private set; }

    public int Repeat { get; private set; }

    /// <summary>
    /// Expects at least seven columns in the order of the index constants above. Dialog id and
    /// repeat must parse as integers, otherwise int.Parse throws, while the other five are kept as
    /// text.
    /// </summary>
    public void ParseData(string[] _triggerData) {
      DialogId = int.Parse(_triggerData[DATA_TRIGGER_DIALOG_ID].Trim());
      State = _triggerData[DATA_TRIGGER_STATE].Trim();
      Trigger1 = _triggerData[DATA_TRIGGER_TRIGGER1].Trim();
      TriggerValue1 = _triggerData[DATA_TRIGGER_TRIGGER_VALUE1].Trim();
      Trigger2 = _triggerData[DATA_TRIGGER_TRIGGER2].Trim();
      TriggerValue2 = _triggerData[DATA_TRIGGER_TRIGGER_VALUE2].Trim();
      Repeat = int.Parse(_triggerData[DATA_TRIGGER_REPEAT].Trim());
    }
  }
}
