namespace SonicRadar3
{
    /// <summary>
    /// The overlay a HUDPlaceHolder stands for.
    /// </summary>
    public enum HUDType
    {
        Radar,
        Enhancer,
        Pointer3D
    }

    /// <summary>
    /// Edge or corner under the pointer; the eight edges lie between kBorder_Null and kBorder_Tot.
    /// </summary>
    public enum ECanvaBorderIndex
    {
        kBorder_Null = 0,
        kBorder_Top,
        kBorder_Down,
        kBorder_Left,
        kBorder_Right,
        kBorder_TopLeft,
        kBorder_TopRight,
        kBorder_DownLeft,
        kBorder_DownRight,
        kBorder_Tot
    }

    /// <summary>
    /// Drag in progress; kNone is the default of an unset field.
    /// </summary>
    public enum ECurrentAction
    {
        kNone = 0,
        kMove,
        kResize
    }
}
