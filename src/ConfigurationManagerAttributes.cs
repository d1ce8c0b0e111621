// What BepInEx.ConfigurationManager shows for a setting.
internal sealed class ConfigurationManagerAttributes
{
  /// <summary>
  /// Lower numbers sort further down within a section of the settings window.
  /// </summary>
  public int? Order;
  public bool? IsAdvanced;
  public string DispName;
  public string Description;
  public string Category;
}
