/*
 * Gives the launcher a new CookyApplication as the app to run.
 */

public class CookyAppLaucher : BaseAppLauncher
{
    protected override BaseApplication CreateApp()
    {
        return new CookyApplication();
    }
}
