/*
 * Plain result shape: two status flags plus Card and Message strings.
 */
namespace DreadHunger.Models;

public class OrderResponse
{
    public bool TradeStatus { get; set; }

    public bool OrderStatus { get; set; }

    public string Card { get; set; }

    public string Message { get; set; }
}
