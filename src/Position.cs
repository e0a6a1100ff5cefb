// A cell of the board: x is the column, y the row (row 0 at the top). Serialised as y * 10 + x (ToInt).
public struct Position
{
    public int x;
    public int y;

    public static Position UnAvailablePos
    {
        get { return new Position(-1, -1); }
    }

    public Position(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static Position CreatePosition(int serial)
    {
        return new Position(serial % 10, serial / 10);
    }

    public static int ToInt(int x, int y)
    {
        return y * 10 + x;
    }

    public int ToInt()
    {
        return ToInt(x, y);
    }

    public void Set(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool IsAvailable()
    {
        return x >= 0 && y >= 0;
    }

    public void MakeItUnAvailable()
    {
        x = -1;
        y = -1;
    }

    public override bool Equals(object obj)
    {
        return obj is Position && ((Position)obj).x == x && ((Position)obj).y == y;
    }

    public override int GetHashCode()
    {
        return ToInt(x, y);
    }

    public override string ToString()
    {
        return "(" + x + "," + y + ")";
    }
}
