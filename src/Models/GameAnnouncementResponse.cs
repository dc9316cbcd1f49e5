/*
 * Holds an announcement reply's numeric code, message text and announcement text;
 * GameAnnouncementResponseContext serializes it.
 */
namespace DreadHunger.Models;

public class GameAnnouncementResponse
{
    public int Code { get; set; }

    public string Message { get; set; }

    public string Announcement { get; set; }
}
