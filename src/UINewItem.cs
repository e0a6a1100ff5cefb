/*
 * Collects rewards into up to eight slots and then shows them in one popup. Callers first use the
 * static Append methods and then call ShowItems. m_instance is set in OnCreate, and each static
 * entry point creates the window if it is missing. Gold, pet points and each distinct item take
 * the next free slot on their first append, and later appends only raise the count. OnBack plays
 * the fly effects, restores the amounts deducted during appends and closes the popup. OnHide
 * clears all collected state and fires the ShowItems callback once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UINewItem : UIWindow
{
    Transform m_goldFrom;
    Transform m_petFrom;

    /// <summary>
    /// Item1 to Item8 slot transforms. m_freeIndex must stay below eight.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    /// <summary>
    /// The slot of each distinct item, in first-append order, matching the key order passed to
    /// PlayFlyItems.
    /// </summary>
    List<Transform> m_froms = new List<Transform>();

    private static UINewItem m_instance;
    private int m_addGold;
    private int m_addPetPoint;

    /// <summary>
    /// Item to total count, and item to slot index. Both are cleared in OnHide.
    /// </summary>
    private Dictionary<PurchasedItem, int> m_getItemMap = new Dictionary<PurchasedItem, int>();
    private Dictionary<PurchasedItem, int> m_itemIndexMap = new Dictionary<PurchasedItem, int>();

    private int m_freeIndex;
    private int m_goldIndex;
    private int m_petPointIndex;
    /// <summary>
    /// The number of slots per row used by the arrange methods.
    /// </summary>
    private static int m_base = 3;
    private System.Action m_callback;
    UIButton m_okBtn;
    private bool m_pop;

    public UINewItem()
        : base()
    {
    }

    public override void OnCreate()
    {
        // Set before base.OnCreate, so the static methods can reach the instance once the window
        // exists.
        m_instance = this;
        base.OnCreate();
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        AddChildComponentMouseClick("OKBtn", OnBack);
        for (int i = 0; i < 8; i++)
        {
            m_items.Add(GetChildComponent<Transform>("Item" + (i + 1)));
        }
    }

    /// <summary>
    /// Disables OK so a second press cannot repeat the effects. The amounts are copied because
    /// OnHide may zero the fields before the 0.5 second add runs.
    /// </summary>
    public void OnBack()
    {
        m_okBtn.isEnabled = false;
        var tempGold = m_addGold;
        var tempPet = m_addPetPoint;

        bool hasItem = m_getItemMap.Count > 0;

        if (m_getItemMap.Count > 0)
        {
            HudManager.Instance.PlayFlyItems(m_getItemMap.Keys.ToList(), m_froms, m_getItemMap.Values.ToList(), () =>
            {
                Timer.AddDelayFunc(0.3f, () =>
                {
                    Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
                });
            });
        }

        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_goldFrom, m_addGold);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_petFrom, m_addPetPoint);

        Timer.AddDelayFunc(0.5f, () =>
        {
            LocalUser.Current.Coins += tempGold;
            LocalUser.Current.PetPoint += tempPet;
        });
        // With items, the popup closes 0.3 seconds after the item fly finishes. Without items, it
        // closes on a fixed one-second timer.
        if (!hasItem)
        {
            Timer.AddDelayFunc(1.0f, () =>
            {
                Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
            });
        }

    }

    public static void AppendGold(int goldNum)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        // Coins are taken off here and given back by OnBack after the fly effect, so the shown
        // balance rises only as the effect lands.
        LocalUser.Current.Coins -= goldNum;

        // The first positive gold append claims a slot. For example, gold then pet points gives
        // gold slot 0 and pet slot 1, and m_freeIndex becomes 2.
        if (m_instance.m_addGold == 0 && goldNum > 0)
        {
            m_instance.m_goldIndex = m_instance.m_freeIndex;
            m_instance.m_goldFrom = m_instance.m_items[m_instance.m_goldIndex];
            m_instance.m_freeIndex++;
        }

        m_instance.m_addGold += goldNum;

        var item = m_instance.m_items[m_instance.m_goldIndex].GetComponent<UISprite>();
        var buffTime = item.transform.FindComponent<UILabel>("BuffTime");
        var itemNum = item.transform.FindComponent<UILabel>("ItemNum");
        if (buffTime != null)
        {
            buffTime.gameObject.SetActive(false);
        }
        item.spriteName = "BoxGold";
        itemNum.text = "x" + m_instance.m_addGold;
    }

    public static void AppendPetPoint(int petPointNum)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        // Mirrors the coin deduction in AppendGold, and OnBack adds the points back.
        PetManager.Singleton.AddPetPoint(-petPointNum);

        if (m_instance.m_addPetPoint == 0 && petPointNum > 0)
        {
            m_instance.m_petPointIndex = m_instance.m_freeIndex;
            m_instance.m_petFrom = m_instance.m_items[m_instance.m_petPointIndex];
            m_instance.m_freeIndex++;
        }

        m_instance.m_addPetPoint += petPointNum;

        var item = m_instance.m_items[m_instance.m_petPointIndex].GetComponent<UISprite>();
        var itemNum = item.transform.FindComponent<UILabel>("ItemNum");
        var buffTime = item.transform.FindComponent<UILabel>("BuffTime");
        if (buffTime != null)
        {
            buffTime.gameObject.SetActive(false);
        }
        item.spriteName = "BoxPetPoint";
        itemNum.text = "x" + m_instance.m_addPetPoint;
    }

    public static void AppendItem(PurchasedItem item, int num, int timelimit = 0)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        // A repeated item adds to its count and reuses its slot. A new item claims the next free
        // slot and a fly source.
        if (m_instance.m_getItemMap.ContainsKey(item))
        {
            m_instance.m_getItemMap[item] += num;
        }
        else
        {
            m_instance.m_getItemMap.Add(item, num);
            m_instance.m_itemIndexMap.Add(item, m_instance.m_freeIndex);
            m_instance.m_froms.Add(m_instance.m_items[m_instance.m_freeIndex]);
            m_instance.m_freeIndex++;
        }

        var itemTemp = m_instance.m_items[m_instance.m_itemIndexMap[item]].GetComponent<UISprite>();
        var buffTime = itemTemp.transform.FindComponent<UILabel>("BuffTime");
        var itemNum = itemTemp.transform.FindComponent<UILabel>("ItemNum");
        if (buffTime != null)
        {
            buffTime.gameObject.SetActive(false);
        }

        string itemLabel = string.Empty;
        // The infinite heart always uses the same sprite. Its duration goes to BuffTime as "24h",
        // or to the count text as "(24h)" when that label is missing.
        if (item == PurchasedItem.Item_InfiniteHeart)
        {
            if (buffTime != null)
            {
                buffTime.gameObject.SetActive(true);
                buffTime.text = timelimit.ToString()+"h";
            }else
            {
                itemLabel = "(" + timelimit.ToString() + "h)";
            }
            itemTemp.spriteName = "Item_InfiniteHeart_3";
        }
        else
        {
            itemTemp.spriteName = item.ToString();
        }
        itemNum.text = "x" + m_instance.m_getItemMap[item] + itemLabel;
    }

    /// <summary>
    /// Resets everything the Append methods accumulated so the next batch starts at slot 0. The
    /// callback is cleared after it runs, so it fires once per ShowItems.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_instance.m_froms.Clear();
        m_instance.m_goldFrom = null;
        m_instance.m_petFrom = null;
        m_instance.m_itemIndexMap.Clear();
        m_instance.m_addGold = 0;
        m_instance.m_addPetPoint = 0;
        m_instance.m_freeIndex = 0;
        m_instance.m_getItemMap.Clear();
        if (m_callback != null)
        {
            m_callback();
        }
        m_callback = null;
    }

    public static void ShowItems(System.Action callback, bool popSub = false)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
        m_instance.m_pop = popSub;
        m_instance.m_callback = callback;
        // Only the first m_freeIndex slots are shown, so with two rewards, slots 0 and 1 show.
        for (int i = 0; i < 8; i++)
        {
            m_instance.m_items[i].gameObject.SetActive(i < m_instance.m_freeIndex);
        }
        m_instance.m_okBtn.isEnabled = true;
        // popSub selects a sub-window popup instead of a normal popup.
        if (m_instance.m_pop == true)
        {
            Match3Application.Singleton.mCurGameState.PopUpSubWindow(m_instance);
        }
        else
        {
            Match3Application.Singleton.mCurGameState.PopUpWindow(m_instance);
        }
        if (m_instance.GetChildComponent<UITable>("Items") != null)
        {
            m_instance.GetChildComponent<UITable>("Items").repositionNow = true;
        }
    }

    /// <summary>
    /// Lays out the used slots in rows of m_base. For example, 5 slots give two rows: row 0 at x
    /// -220, 0 and 220, and row 1 with two slots at -110 and 110. When the count divides evenly,
    /// the last row also uses the normal layout.
    /// </summary>
    private static void DisposeArrange()
    {
        int freeCount = m_instance.m_freeIndex;
        int rowCount = (int)Mathf.Ceil(freeCount / (float)m_base);
        int restNum = freeCount % m_base;

        for (int i = 0; i < rowCount; i++)
        {
            int rowNumber = i + 1;
            if (rowNumber < rowCount)
            {
                ItemArrangeNromal(i);
            }
            else
            {
                ItemArrangeSpecial(i, restNum);
            }
        }
    }

    private static void ItemArrangeNromal(int row)
    {
        int firstIndex = row * m_base;
        for (int i = 0; i < m_base; i++)
        {
            // Slots sit 220 units apart, centred on x 0, with each row 220 units higher.
            m_instance.m_items[firstIndex + i].gameObject.transform.localPosition = new Vector3(-220 + 220 * i, 220 * row, 0f);
        }
    }

    private static void ItemArrangeSpecial(int row, int restNum)
    {
        int firstIndex = row * m_base;
        if (restNum == 1)
        {
            m_instance.m_items[firstIndex].gameObject.transform.localPosition = new Vector3(0f, 220 * row, 0f);
        }
        else if (restNum == 2)
        {
            m_instance.m_items[firstIndex].gameObject.transform.localPosition = new Vector3(-110, 220 * row, 0f);
            m_instance.m_items[firstIndex + 1].gameObject.transform.localPosition = new Vector3(110, 220 * row, 0f);
        }
        else
        {
            ItemArrangeNromal(row);
        }
    }
}
