// One activity entry of the server's GameInfo (GameEnviroment.Activities); the game reads no field of it.
public class ActivityItem
{
}
