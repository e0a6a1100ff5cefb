/*
 * The developer's stage editor panel (opened from the level head's EditorBtn): the tool that a tap
 * on the board uses (GlobalVars.EditState) and what it puts there: a colour, a special block, the
 * cell's grid flags, a big grid; and the values that GameLogic gives a round door, a treasure box
 * or a fish birth when the developer places one. Each tool, colour, special and big grid is a
 * toggle of its group named after its value; the checked grid flags make up the cell's flags.
 * Closing it ends the edit mode.
 */
using System;
using System.Linq;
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
        Pick<TEditState>("Tools", tool =>
        {
            GlobalVars.EditState = tool;
            // A portal is drawn with flag 1, a conveyor with a flag above 1; both start at a first cell.
            GlobalVars.EditingPortal = new Portal { flag = tool == TEditState.EditPortalTransporter ? 2 : 1 };
        });
        Pick<TBlockColor>("Colors", color => GlobalVars.EditingColor = color);
        Pick<TSpecialBlock>("Specials", special => GlobalVars.EditingSpecial = special);
        Pick<int>("BigGrids", id => GlobalVars.EditingBigGrid = CapsConfig.Instance.GetBigGridData(id));
        UIToggle[] grids = GetChildComponent<Transform>("Grids").GetComponentsInChildren<UIToggle>();
        foreach (UIToggle grid in grids)
        {
            EventDelegate.Add(grid.onChange, () => GlobalVars.EditingGrid = grids.Where(p => p.value)
                .Aggregate(0L, (flags, p) => flags | (long)Enum.Parse(typeof(GridFlag), p.name)));
        }
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            GetChildComponent<UIToggle>("Normal").value = true;
            GlobalVars.EditStageMode = false;
            HideWindow(true);
        });
    }

    private void Pick<T>(string group, Action<T> pick)
    {
        foreach (UIToggle toggle in GetChildComponent<Transform>(group).GetComponentsInChildren<UIToggle>())
        {
            T value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), toggle.name) : (T)Convert.ChangeType(toggle.name, typeof(T));
            EventDelegate.Add(toggle.onChange, () =>
            {
                if (toggle.value)
                {
                    pick(value);
                }
            });
        }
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
