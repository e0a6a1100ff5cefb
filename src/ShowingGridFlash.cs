// A grid cell that flashes from startTime on.
public class ShowingGridFlash
{
    public Position pos;
    public float startTime;
}
