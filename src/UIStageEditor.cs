/*
 * The developer's stage editor panel (opened from the level head's EditorBtn): the values that
 * GameLogic gives a round door, a treasure box or a fish birth when the developer places one on
 * the board. Closing it ends the edit mode.
 */
using UnityEngine;

public class UIStageEditor : UIWindow
{
    private UIToggle m_doorState;
    private UIInput m_doorOpenRound;
    private UIInput m_doorCloseRound;
    private UIInput m_doorCurrentRound;
    private UIInput m_treasureBoxCount;
    private UIInput m_fishBirthCount;

    public override void OnCreate()
    {
        base.OnCreate();
        m_doorState = GetChildComponent<UIToggle>("DoorState");
        m_doorOpenRound = GetChildComponent<UIInput>("DoorOpenRound");
        m_doorCloseRound = GetChildComponent<UIInput>("DoorCloseRound");
        m_doorCurrentRound = GetChildComponent<UIInput>("DoorCurrentRound");
        m_treasureBoxCount = GetChildComponent<UIInput>("TreasureBoxCount");
        m_fishBirthCount = GetChildComponent<UIInput>("FishBirthCount");
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            GlobalVars.EditStageMode = false;
            HideWindow(true);
        });
    }

    public bool GetDoorState()
    {
        return m_doorState.value;
    }

    public int GetDoorOpenRound()
    {
        return ReadInt(m_doorOpenRound);
    }

    public int GetDoorCloseRound()
    {
        return ReadInt(m_doorCloseRound);
    }

    public int GetDoorCurrentRound()
    {
        return ReadInt(m_doorCurrentRound);
    }

    public int GetTreasureBoxCount()
    {
        return ReadInt(m_treasureBoxCount);
    }

    public int GetFishBirthCount()
    {
        return ReadInt(m_fishBirthCount);
    }

    private static int ReadInt(UIInput input)
    {
        int value;
        return int.TryParse(input.value, out value) ? value : 0;
    }
}
