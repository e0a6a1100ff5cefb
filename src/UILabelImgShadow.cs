/*
 * Mirrors the parent's UILabel into this object's UILabel like the border helper, but names the
 * object with _shadow and places it two depths below the source, beneath both the text and any
 * border copy. Init copies the layout once at Start, and Update copies the text every frame, in
 * edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILabelImgShadow : MonoBehaviour
{
    UILabel m_label;
    UILabel m_shadowFont;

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
                throw new System.Exception("没有找到UILabel!");
            }
        }

        this.name = m_label.name + "_shadow";

        m_shadowFont = this.gameObject.GetComponent<UILabel>();

        SetShadow();
    }

    void SetShadow()
    {
        m_shadowFont.fontSize = m_label.fontSize;
        m_shadowFont.overflowMethod = m_label.overflowMethod;
        m_shadowFont.alignment = m_label.alignment;
        m_shadowFont.width = m_label.width;
        m_shadowFont.height = m_label.height;
        m_shadowFont.depth = m_label.depth - 2;
        m_shadowFont.pivot = m_label.pivot;
        m_shadowFont.applyGradient = false;
        m_shadowFont.transform.localPosition = Vector3.zero;
    }
	// Update is called once per frame
	void Update ()
    {
        m_shadowFont.text = m_label.text;

    }
}
