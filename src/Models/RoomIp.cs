/*
 * Carries an integer code, a message and an IP string; strings may be null.
 */
#nullable disable
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

#pragma warning disable 1591
public class RoomIp
{
    public int Code { get; set; }
    public string Message { get; set; }
    public string Ip { get; set; }
}
#pragma warning restore 1591
