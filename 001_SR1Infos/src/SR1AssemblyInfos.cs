namespace SR1Infos
{
  /// <summary>
  /// Being const, these values are copied into each using assembly at compile time, so changes need
  /// those assemblies rebuilt.
  /// </summary>
  public static class SR1AssemblyInfos 
  {
    #region Constantes statiques d'informations relatives à l'assembly
    public const string g_sAssemblyProduct = "SR1";
    public const string g_sAssemblyDisplayProductName = "Sonic Radar";
    public const string g_sAssemblyTechno = "Sonic Studio";
    public const string g_sAssemblyProductType = "APO";
    public const string g_sAssemblyCompany = "ObroDorcomputer.Inc";
    public const string g_sAssemblyWebSite = "www.briveria.example";
    public const string g_sAssemblyVersionMajor = "1";
    public const string g_sAssemblyVersionMinor = "2";
    public const string g_sAssemblyVersionPatch = "5";
    /// <summary>
    /// A literal, not built from the three parts above, so each edit to them must be repeated here.
    /// </summary>
    public const string g_sAssemblyVersion = "1.2.5";
    public const string g_sAssemblyShortVersion = "1.2.5";
    public const string g_sAssemblyTrademark = "Sonic Studio";
    public const string g_sAssemblyCopyright = "Copyright ObroDorcomputer.Inc© 2013";
    public const string g_sAssemblyFileVersion = "1.2.5.41937";
    #endregion
  }
}
