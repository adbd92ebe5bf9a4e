namespace PellaRen
{
    /// <summary>
    /// Bar models of the overlay, sent to the launcher as uint and stored by name in the settings
    /// file. None is 0, the others follow in order.
    /// </summary>
    public enum EModel
    {
        kModel_None = 0,
        kModel_Radar,
        kModel_Diamond,
        kModel_Triangle,
        kModel_Line
    }
}
