/*
 * Small pop-up showing how many stages remain until the chase key stage and how long the key stays
 * active. OnShow computes the remaining stages once, and OnUpdate refreshes the countdown every
 * frame.
 */
using UnityEngine;

public class UIChasingTip : UIWindow 
{
    private UILabel labelDes;
    private UILabel labelStageCount;
    private UILabel labelCountDown;

	public UIChasingTip()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        labelDes = GetChildComponent<UILabel>("LabelDes");
        labelStageCount = GetChildComponent<UILabel>("LabelStageCount");
        labelCountDown = GetChildComponent<UILabel>("LabelCountDown");
    }

    public override void OnShow()
    {
        base.OnShow();

        // E.g. key stage 12 with 10 stages available gives 2 and the plural text; 1 or less uses
        // the singular.
        int stageLeft = ChasingManager.Instance.GetKeyStageId() - LocalUser.Current.StageAvailableCount;
        labelStageCount.text = stageLeft.ToString();

        if (stageLeft > 1)
        {
            labelDes.text = "levels left";
        }
        else
        {
            labelDes.text = "level left";
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        labelCountDown.text = StringHelper.GetTimeCountDownString(ChasingManager.Instance.GetKeyActiveCountDown());
    }
}
