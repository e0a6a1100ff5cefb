/*
 * Mirrors the UILabel on the parent into this object's own UILabel, one depth below it, so the
 * copy draws behind the text as a border layer. Start runs Init once, which finds the parent
 * label, renames this object after it and copies its size, alignment, pivot and font size. Update
 * then copies the text every frame, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILabelImgBoder : MonoBehaviour
{
    UILabel m_label;
    UILabel m_boderlabel;

    void Start()
    {
        Init();
    }

    void Init()
    {
        if(m_label==null)
        {
            m_label = this.transform.parent.GetComponent<UILabel>();
            if (m_label == null)
            {
                // Every later step reads the parent label, so its absence stops Init here.
                throw new System.Exception("没有找到UILabel!");
            }
        }

        this.name = m_label.name + "_boder";

        if (m_boderlabel == null)
        {
            m_boderlabel = this.GetComponent<UILabel>();
        }
        SetBoder();
    }

    void SetBoder()
    {
        m_boderlabel.fontSize = m_label.fontSize;
        m_boderlabel.overflowMethod = m_label.overflowMethod;
        m_boderlabel.alignment = m_label.alignment;
        m_boderlabel.width = m_label.width;
        m_boderlabel.height = m_label.height;
        // One depth below the source; the shadow helper uses two below, so a border sits between
        // text and shadow.
        m_boderlabel.depth = m_label.depth - 1;
        m_boderlabel.pivot = m_label.pivot;
        m_boderlabel.applyGradient = false;
        m_boderlabel.transform.localPosition = Vector3.zero;
    }
	// Update is called once per frame
	void Update ()
    {
        m_boderlabel.text = m_label.text;
        m_boderlabel.enabled = true;

    }
}
