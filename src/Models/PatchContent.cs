namespace DreadHunger.Models;

/// <summary>
/// One patch of the server's patch list (read through PatchContentContext).
/// </summary>
public class PatchContent
{
    public string PatchName { get; set; }
    public string PatchIntroduce { get; set; }
    public string PatchImgUrl { get; set; }
    public string PatchVideoName { get; set; }
    public string PatchVideoUrl { get; set; }
    public string PatchFileName { get; set; }
    public string PatchUrl { get; set; }
    /// <summary>
    /// Lower-case hex MD5 of the patch script.
    /// </summary>
    public string PatchJsMd5 { get; set; }
}
