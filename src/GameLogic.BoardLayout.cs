/*
 * Holds board-layout constants and timing values, plus two helpers: one flies a particle effect
 * between two board cells with an optional delayed sound, the other replaces the live grid with a
 * captured render-texture image when render textures are supported.
 */
using UnityEngine;

public partial class GameLogic
{
    public static int TotalColorCount = 6;      
    public static int BlockCountX = 9;
    public static int BlockCountY = 9;

    public static float BLOCKWIDTH = 68;
    public static float BLOCKHEIGHT = 68;

    /// <summary>
    /// These half sizes are separate values, so changing BLOCKWIDTH or BLOCKHEIGHT does not update
    /// them.
    /// </summary>
    public static float BLOCKWIDTHHALF = 34;
    public static float BLOCKHEIGHTHALF = 34;

    public static float gameAreaX = 16;
    public static float gameAreaY = 90;
    public static int baseGameAreaY = 80;

    public static float ShowHelpTimeInterval = 3;      //auto show help time interval
    public static float ShowHelpAnimDuration = 2;      //help animation duration time
    public static float ShowNoPossibleExhangeTextTime = 1;
    public static int StepRewardInterval = 60;
    public static float SugarCrushAnimTime = 0.3f;

    public void AddFlyParticleEffect(string effectName, string audioName, Position startPos, Position endPos, float flyDuration, float startDelay, float lifeTime)
    {
        // GetYPos takes the column as well as the row, and the result is negated. Both ends sit at
        // z -1 under m_capsPool.
        FlyEffectManager.Singleton.AddFlyPartile(effectName, new Vector3(GetXPos(startPos.x), -GetYPos(startPos.x, startPos.y), -1), new Vector3(GetXPos(endPos.x), -GetYPos(endPos.x, endPos.y), -1), flyDuration, m_capsPool.transform, startDelay, lifeTime, string.Empty);
        if(GlobalVars.UseSFX)
        {
            // Waiting startDelay makes the sound start with the flight rather than at call time.
            Timer.AddDelayFunc(startDelay, () =>
            {
                AudioController.Play(audioName);
            });
        }
    }

    public void PrepareBackground()
    {
        // Returning here leaves the grid and corner objects visible.
        if (!RenderTex.IsSuppoort())
        {
            return;
        }

        // The two-argument Vector3 constructor sets z to 0.
        Match3Application.Singleton.ClipRoot.transform.localPosition = new Vector3(BaseApplication.BaseSingleton.SnapX(Match3Application.Singleton.ClipRoot.transform.localPosition.x), BaseApplication.BaseSingleton.SnapY(Match3Application.Singleton.ClipRoot.transform.localPosition.y));

        var rt = Match3Application.Singleton.ClipRoot.transform.Find("Camera").GetComponent<RenderTex>();
        rt.Clip(() =>
        {
            var img = GameState.Instance.GameArea.transform.Find("GameZoneClipPanel/ZoneClip").GetComponent<UITexture>();
            img.mainTexture = rt.Screen;

            img.LocalPositionX(BaseApplication.BaseSingleton.Width / 2);
            img.LocalPositionY(-(float)BaseApplication.BaseSingleton.Height / 2);
            img.MakePixelPerfect();
        });

        // These objects are hidden right after Clip is requested, not inside its callback.
        m_gridInstance.SetActive(false);
        foreach(var o in m_angle4DirInstances)
        {
            o.SetActive(false);
        }
    }
}
