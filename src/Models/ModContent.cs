namespace DreadHunger.Models;

/// <summary>
/// One mod of the server's mod list (read through ModContentContext); ModType is the Id of its sub-category.
/// </summary>
public class ModContent
{
    public int ModType { get; set; }
    public string ModName { get; set; }
    public string ModIntroduce { get; set; }
    public string ModImgUrl { get; set; }
    public string ModVideoName { get; set; }
    public string ModVideoUrl { get; set; }
    public string ModPakFileName { get; set; }
    public string ModSigFileName { get; set; }
    public string ModPakUrl { get; set; }
    public string ModSigUrl { get; set; }
    /// <summary>
    /// Lower-case hex MD5 of the pak file, compared with UtilityTools.CalculateMD5Checksum.
    /// </summary>
    public string ModPakMd5 { get; set; }
}
