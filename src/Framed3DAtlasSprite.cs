/*
 * Animates a MeshAtlas by switching its sprite name to prefix plus a 1-based frame number,
 * stepping once each 1/frameRate seconds of Timer time. Start picks a random starting frame from 0
 * to 7.
 */
using System;
using UnityEngine;

public class Framed3DAtlasSprite : MonoBehaviour
{
    public string prefix;
    public int frameCount;
    public float frameRate;
    private MeshAtlas m_sprite;
    private float m_lastFrameTime;
    private int curFrame;
    private int randFrameStart;
    public bool bLoop = true;

    private void Start()
    {
        this.m_sprite = base.GetComponent<MeshAtlas>();
        this.m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
        this.curFrame = UnityEngine.Random.Range(0, 8);
    }

    public void ResetToBeginningPos()
    {
        this.curFrame = 0;
    }

    private void Update()
    {
        // When bLoop is false, frames stop advancing once curFrame + 1 reaches frameCount.
        if ((this.bLoop || ((this.curFrame + 1) < this.frameCount)) && ((Timer.GetSysTimeSinceStartUp() - this.m_lastFrameTime) > (1f / this.frameRate)))
        {
            this.m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
            this.curFrame++;
            // With frameCount 4 and curFrame 9, the index is 1 and the sprite becomes prefix +
            // "2".
            int frameIndex = (this.curFrame + this.randFrameStart) % this.frameCount;
            this.m_sprite.spriteName = this.prefix + (frameIndex + 1);
        }
    }
}
