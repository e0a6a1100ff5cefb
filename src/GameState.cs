/*
 * Abstract base for a game-play state. It extends State with a game area object and declares the
 * quit, retry, end-of-game, challenge and map-return actions that each concrete state must
 * implement. The static Instance holds one shared state and is not assigned here.
 */
using UnityEngine;

public abstract class GameState : State
{
    public static GameState Instance = null;
    public GameObject GameArea { get; protected set; }
    
    protected bool m_bGameLogicStarted;

    public abstract void PopUpQuitGameUI(bool confirm = true);
    protected abstract void QuitChallenge(bool submitData = true);
    public abstract void QuitGame();
    public abstract void PopUpGameEndUI();
    public abstract void PopUpGameEndSpecialUI();
    public abstract void PopUpRetryUI(bool bShowReduceHeart);
    public abstract void PopUpChallengeStageUI(bool refresh = true);

    protected int m_waitLoadingCount;

    public abstract void BackToMap();
}
