/*
 * Plain data holder for one story step: stage, image and text.
 */
using UnityEngine;

public class StoryData
{
    // 关卡编号
    public int BlockStage;
    // 阶段动画图片
    public string Img;
    // 阶段文本
    public string Content;
}
