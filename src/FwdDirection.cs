/// <summary>
/// Picks one of six signed axes, plus or minus X, Y or Z.
/// </summary>
public enum FwdDirection
{
    X_AXIS,
    Y_AXIS,
    Z_AXIS,
    MINUS_X_AXIS,
    MINUS_Y_AXIS,
    MINUS_Z_AXIS,
}
