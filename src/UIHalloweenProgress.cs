/*
 * Shows a five-step progress strip for whichever half of the festival is active. After more than
 * four finished stages, the icons are relabelled 6–10 and progress is counted from 5. Finished
 * steps get one sprite and the rest another. A hat marker appears on the next step, and the last
 * icon always keeps its own sprite.
 */
using UnityEngine;

public class UIHalloweenProgress : UIWindow
{
    /// <summary>
    /// Icon i is bound to child "LevelIcon(i+1)" and owns a "Label" and a "Hat" child.
    /// </summary>
    UISprite[] levelIcons = new UISprite[5];
    UILabel[] levelLabels = new UILabel[5];

    public override void OnCreate()
    {
        base.OnCreate();
        for (int i = 0; i < levelLabels.Length; i++)
        {
            levelIcons[i] = this.GetChildComponent<UISprite>("LevelIcon" + (i + 1));
            levelLabels[i] = UIToolkits.FindComponent<UILabel>(levelIcons[i].transform, "Label");
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        for (int i = 0; i < levelIcons.Length; i++)
        {
            // Every hat starts hidden, so at most the current step shows one.
            UIToolkits.FindComponent<Transform>(levelIcons[i].transform, "Hat").gameObject.SetActive(false);
            // With FinishedStageId 7, labels read 6–10, icons 0–1 are done and icon 2 (level 8)
            // gets the hat. With FinishedStageId 2, labels read 1–5 and icon 2 gets the hat.
            if (FestivalManager.Instance.halloweenActivity.FinishedStageId > 4)
            {
                levelLabels[i].text = (i + 6).ToString();
                if (i < FestivalManager.Instance.halloweenActivity.FinishedStageId - 5)
                {
                    levelIcons[i].spriteName = "process_button_1";
                }
                else
                {
                    levelIcons[i].spriteName = "process_button_2";
                    if (i == FestivalManager.Instance.halloweenActivity.FinishedStageId - 5)
                    {
                        UIToolkits.FindComponent<Transform>(levelIcons[i].transform, "Hat")
                            .gameObject.SetActive(true);
                        PlayHatEffect(UIToolkits.FindComponent<Transform>(levelIcons[i].transform, "Hat").transform);
                    }
                }
            }
            else
            {
                levelLabels[i].text = (i + 1).ToString();
                if (i < FestivalManager.Instance.halloweenActivity.FinishedStageId)
                {
                    levelIcons[i].spriteName = "process_button_1";
                }
                else
                {
                    levelIcons[i].spriteName = "process_button_2";
                    if (i == FestivalManager.Instance.halloweenActivity.FinishedStageId)
                    {
                        UIToolkits.FindComponent<Transform>(levelIcons[i].transform, "Hat")
                            .gameObject.SetActive(true);
                        PlayHatEffect(UIToolkits.FindComponent<Transform>(levelIcons[i].transform, "Hat").transform);
                    }
                }
            }
            // Applied after the branch, so the final icon's sprite replaces whatever progress
            // sprite was chosen.
            if (i == levelIcons.Length - 1)
            {
                levelIcons[i].spriteName = "process_button_3";
            }
            levelIcons[i].MakePixelPerfect();
            // Set after MakePixelPerfect, so every icon is enlarged by 1.2 from its native size.
            levelIcons[i].GetComponent<Transform>().localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }
    }


    public void PlayHatEffect(Transform hat)
    {
        // Zero scale keeps the hat invisible until its tweens start after 0.5. Resetting them
        // first makes each show replay from the start.
        hat.transform.localScale = Vector3.zero;
        Timer.AddDelayFunc(0.5f, delegate ()
        {
            hat.GetComponent<TweenScale>().ResetToBeginning();
            hat.GetComponent<TweenScale>().PlayForward();
            hat.GetComponent<TweenPosition>().ResetToBeginning();
            hat.GetComponent<TweenPosition>().PlayForward();
        });
    }
}
