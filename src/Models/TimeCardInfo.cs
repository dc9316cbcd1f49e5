/*
 * Defines plain data classes for time cards and payment channels, grouped by TimeCardInfo, plus a
 * source-generated System.Text.Json context.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;
[JsonSerializable(typeof(CreateServerRequest))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
public partial class CreateServerRequestContext : JsonSerializerContext;
/// <summary>
/// The JSON context above generates serializer metadata only for CreateServerRequest, int and
/// double.
/// </summary>
public class TimeCard
{

    public int ID { get; set; }
    
    public string Subject { get; set; }
    
    public int CardTime { get; set; }
    
    public double Total_amount { get; set; }
    
    public string Introduce { get; set; }
}

public class PayChannelInfo
{

    public int Id { get; set; }
    
    public string Subject { get; set; }
    
    public string Logo { get; set; }
}

/// <summary>
/// Both lists start as null because neither property has an initializer.
/// </summary>
public class TimeCardInfo
{

    public List<TimeCard> CardList { get; set; }
    
    public List<PayChannelInfo> PayChannelList { get; set; }
}
