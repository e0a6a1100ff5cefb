// Curve added to a fly: a bump up and down, or x and y moved by separate curves.
public enum CurveFlyCase
{
    UpDown,
    XY,
}
