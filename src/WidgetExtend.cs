// Extension for widgets whose alpha is set by a call (GameBlock.m_hp).
public static class WidgetExtend
{
    public static void SetAlpha(this UIWidget widget, float alpha)
    {
        widget.alpha = alpha;
    }
}
