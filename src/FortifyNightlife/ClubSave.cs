/*
 * Holds the club's saved state as settable properties: ownership, upgrade flags, nights run, money
 * totals, last night's results, popularity, lighting mode and lot.
 */
namespace FortifyNightlife;

internal sealed class ClubSave
{
    public bool Owned { get; set; }
    public bool Sound { get; set; }
    public bool Lights { get; set; }
    public bool Vip { get; set; }
    public bool Office { get; set; }
    public bool Security { get; set; }
    public bool Terrace { get; set; }
    public float Pending { get; set; }
    /// <summary>
    /// Defaults to -1 rather than 0, and popularity defaults to 20.
    /// </summary>
    public int LastNightDay { get; set; } = -1;
    public int Nights { get; set; }
    public float Earned { get; set; }
    public float Laundered { get; set; }
    public float LastTake { get; set; }
    public int LastGuests { get; set; }
    public float Popularity { get; set; } = 20f;
    public int LightMode { get; set; }
    public bool ToldForSale { get; set; }
    public string? Lot { get; set; }
}
