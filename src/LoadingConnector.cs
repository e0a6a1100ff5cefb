/*
 * Cycles loadingLabel through zero to three dots, one step every half second.
 */
using UnityEngine;

public class LoadingConnector : MonoBehaviour {

    public UnityEngine.Transform transfromToLoad;
    private float loadingTextAnimInterval = 0.5f;

    public UILabel loadingLabel;

    private int m_lastCount = 0;

    void Update()
    {
        if(loadingLabel == null)
        {
            return;
        }
        // For example, at 1.7 s the step is 3, giving ". . . ", and at 2.1 s it wraps to 0,
        // leaving the label empty. The text is rebuilt only when the step changes.
        int count = (int)(Timer.GetSysTimeSinceStartUp() / loadingTextAnimInterval) % 4;
        if(count != m_lastCount)
        {
            loadingLabel.text = string.Empty;
            for (int i = 0; i < count;i++)
            {
                loadingLabel.text += ". ";
            }

            m_lastCount = count;
        }
    }
}
