namespace DorreLin
{
    /// <summary>
    /// Pan/tilt commands; the numeric value is the command code, starting from stop and going
    /// clockwise from up.
    /// </summary>
    public enum SNKCmd
    {
        /* 0 */ WAIOSNK_STOP,
        /* 1 */ WAIOSNK_TILT_UP,				// up
        /* 2 */ WAIOSNK_TILT_UP_PAN_RIGHT,	// up right
        /* 3 */ WAIOSNK_PAN_RIGHT,			// right
        /* 4 */ WAIOSNK_TILT_DOWN_PAN_RIGHT,// down right
        /* 5 */ WAIOSNK_TILT_DOWN,			// down
        /* 6 */ WAIOSNK_TILT_DOWN_PAN_LEFT,	// down left
        /* 7 */ WAIOSNK_PAN_LEFT,				// left
        /* 8 */ WAIOSNK_TILT_UP_PAN_LEFT,		// up left
    } ;

    public enum WrapOrientation
    {
        HorizontalThenVertical = 0,
        VerticalThenHorizontal = 1
    }
}
