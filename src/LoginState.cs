/*
 * Abstract login-state base, exposing one static instance and UI hooks that each concrete subclass
 * must implement.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class LoginState:State
{

    public static LoginState Instance;
    protected int m_updateCount = 0;

    protected bool m_bFocus = false;

    public abstract void PopChallengeListUI();
	public abstract void PopUpInviteFriend();

    protected abstract void RemoveLoadingPanel();
}
