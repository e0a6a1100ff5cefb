// Animation state of the running role in UIPassOthers.
public enum RunState
{
    Outside,
    Passing,
    End,
    FailedRunning,
    Failed,
}
