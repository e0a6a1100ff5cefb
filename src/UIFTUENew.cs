/*
 * The tutorial overlay driven by FtueManager. LoadFtueData takes the tutorial items due now (on
 * the map, or when a window opens or closes); ShowFTUE shows them in order: after the item's
 * delay its dialog text, head and picture, and, when it points at an object, a finger there. A
 * pointed object gets a FtuePressReceiver, so pressing it reaches OnFtuePress through FtueManager
 * and moves on; without a pointed object, or when the item does not lock the other input, a tap
 * on the mask moves on too. After the last item the overlay closes, the tutorial counts as done
 * when that was its final item, and the caller's function runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIFTUENew : UIWindow
{
    private List<FtueItem> m_items = new List<FtueItem>();
    private int m_index;
    private Action m_endFunc;
    private float m_delay;
    private FtuePressReceiver m_receiver;

    private Transform m_board;
    private UILabel m_dialog;
    private UISprite m_head;
    private UISprite m_picture;
    private Transform m_finger;

    public override void OnCreate()
    {
        base.OnCreate();
        m_board = GetChildComponent<Transform>("Board");
        m_dialog = GetChildComponent<UILabel>("Dialog");
        m_head = GetChildComponent<UISprite>("Head");
        m_picture = GetChildComponent<UISprite>("Picture");
        m_finger = GetChildComponent<Transform>("Finger");
        AddChildComponentMouseClick("Mask", () =>
        {
            if (m_index < m_items.Count && (m_receiver == null || !m_items[m_index].lockEvent))
            {
                NextItem();
            }
        });
    }

    public void LoadFtueData(List<FtueItem> items)
    {
        m_items = new List<FtueItem>(items);
        m_items.Sort((a, b) => a.orderIndex.CompareTo(b.orderIndex));
        m_index = 0;
    }

    public void ShowFTUE(Action endFunc = null)
    {
        m_endFunc = endFunc;
        m_index = 0;
        ShowWindow();
        ShowItem();
    }

    private void ShowItem()
    {
        ReleaseTarget();
        if (m_index >= m_items.Count)
        {
            EndFTUE();
            return;
        }
        FtueItem item = m_items[m_index];
        m_delay = item.delyTime;
        m_board.gameObject.SetActive(m_delay <= 0f);
        m_dialog.text = Localization.Get(item.dialog);
        m_head.spriteName = item.headImage;
        m_picture.gameObject.SetActive(!string.IsNullOrEmpty(item.pic));
        m_picture.spriteName = item.pic;

        GameObject target = string.IsNullOrEmpty(item.pointToGameObject) ? null : GameObject.Find(item.pointToGameObject);
        m_finger.gameObject.SetActive(target != null && item.displayPoint);
        if (target != null)
        {
            m_finger.position = target.transform.position;
            m_receiver = target.GetComponent<FtuePressReceiver>();
            if (m_receiver == null)
            {
                m_receiver = target.AddComponent<FtuePressReceiver>();
            }
            m_receiver.enabled = true;
        }
    }

    private void ReleaseTarget()
    {
        if (m_receiver != null)
        {
            m_receiver.enabled = false;
            m_receiver = null;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_delay > 0f)
        {
            m_delay -= Time.deltaTime;
            if (m_delay <= 0f)
            {
                m_board.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>The pointed object was pressed: on to the next item.</summary>
    public void OnFtuePress()
    {
        if (Visible && m_index < m_items.Count)
        {
            NextItem();
        }
    }

    private void NextItem()
    {
        m_index++;
        ShowItem();
    }

    public void EndFTUE()
    {
        ReleaseTarget();
        FtueItem last = m_items.Count > 0 ? m_items[Mathf.Clamp(m_index, 1, m_items.Count) - 1] : null;
        if (last != null && FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.IsEndFtue(last))
        {
            FtueManager.Instance.FinishedFtue();
        }
        m_items.Clear();
        m_index = 0;
        if (Visible)
        {
            HideWindow(true);
        }
        Action endFunc = m_endFunc;
        m_endFunc = null;
        if (endFunc != null)
        {
            endFunc();
        }
    }
}
