/*
 * Applies one of several stored layouts to a list of linked transforms. Each GroupData holds
 * per-transform position, scale and rotation lists that line up by index with linkTrans. SetGroup
 * raises the hasChange flag when the requested index differs from useGroupIndex, then calls
 * Effect. Effect does nothing unless that flag is set, and it clears the flag when it finishes or
 * rejects the index.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class UIGroupTransform : MonoBehaviour
{
    [SerializeField]
    public List<GroupData> groupDatas;

    /// <summary>
    /// Gate for Effect: while false, Effect returns at once without touching any transform.
    /// </summary>
    public bool hasChange;
    [System.NonSerialized]
    public int useGroupIndex = -1;

    [System.Serializable]
    public class GroupData
    {
       public List<Vector3> pos = new List<Vector3>();
       public List<Vector3> scale = new List<Vector3>();
       public List<Vector3> rotation = new List<Vector3>();
    }

    public List<Transform> linkTrans = new List<Transform>();

    public void Awake()
    {
        // Clears any serialized true, so nothing is applied until SetGroup asks for it.
        hasChange = false;
    }


    private void Update()
    {


    }

    public void Effect(int index)
    {
        if (!hasChange)
        {
            return;
        }
        // An out-of-range index logs an error and drops the pending change, so the next call needs
        // SetGroup again.
        if (index >= groupDatas.Count)
        {

            Debug.LogError(this.gameObject.name +" UIGroupTransform 索引设置错误!");
            hasChange = false;
            return;
        }
        for (int i = 0; i < linkTrans.Count; i++)
        {
            // Null slots are skipped, but they keep their index, so later transforms still line up
            // with the data lists.
            if(linkTrans[i]==null)
            {
                continue;
            }
            // The pos, scale and rotation checks each set the active state in turn, so the last
            // non-empty list decides it. With 3 positions, 2 scales, no rotations and 4
            // transforms, entries 0 and 1 stay active. Entry 2 is activated by pos, then hidden by
            // scale. Entry 3 is hidden.
            if (groupDatas[index].pos.Count > i)
            {
                linkTrans[i].localPosition = groupDatas[index].pos[i];
                linkTrans[i].gameObject.SetActive(true);
            }
            else if (groupDatas[index].pos.Count > 0)
            {
                linkTrans[i].gameObject.SetActive(false);
            }
            if (groupDatas[index].scale.Count > i)
            {
                linkTrans[i].localScale = groupDatas[index].scale[i];
                linkTrans[i].gameObject.SetActive(true);
            }
            else if(groupDatas[index].scale.Count >0)
            {
                linkTrans[i].gameObject.SetActive(false);
            }
            if (groupDatas[index].rotation.Count > i)
            {
                linkTrans[i].localEulerAngles = groupDatas[index].rotation[i];
                linkTrans[i].gameObject.SetActive(true);
            }
            else if (groupDatas[index].rotation.Count > 0)
            {
                linkTrans[i].gameObject.SetActive(false);
            }
        }
        // Resets the flag so repeated Effect calls with the same data do no work until SetGroup
        // raises it again.
        hasChange = false;
    }

    public void SetGroup(int index)
    {
        // The flag is raised only when the index differs from useGroupIndex. Effect then runs in
        // both cases.
        if(index!=useGroupIndex)
        {
            hasChange = true;
        }
        Effect(index);
    }

    /// <summary>
    /// Shows or hides every non-null linked transform at once, regardless of the group data.
    /// </summary>
    public void SetActivite(bool activite)
    {
        
        for (int i = 0; i < linkTrans.Count; i++)
        {
            if (linkTrans[i] != null)
            {
                linkTrans[i].gameObject.SetActive(activite);
            }
        }
    }

}
