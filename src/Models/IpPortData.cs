/*
 * Pairs an IP string with a port for IpPortDataContext's JSON serialization.
 */
#nullable disable
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

#pragma warning disable 1591
public class IpPortData
{
    public string IP { get; set; }
    public int Port { get; set; }
}
#pragma warning restore 1591
