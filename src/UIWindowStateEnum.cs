/*
 * Where a window is in its show/hide cycle (UIWindow.uiWindowState).
 */
public enum UIWindowStateEnum
{
    Hide,
    PlayingShowEffect,
    Show,
    PlayingHideEffect
}
