// Stands in for TimeToFly.Blazor.Leaflet.Models: the marker, icon, tooltip and coordinate Map.cs builds.
using System.Drawing;

namespace TimeToFly.Blazor.Leaflet.Models;

public class LatLng(float lat, float lng)
{
    public float Lat { get; set; } = lat;
    public float Lng { get; set; } = lng;
}

public class Marker(LatLng position)
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public LatLng Position { get; set; } = position;
    public Icon? Icon { get; set; }
    public Tooltip? Tooltip { get; set; }
}

public class Icon(string url)
{
    public string Url { get; set; } = url;
    public Size? Size { get; set; }
    public Point? Anchor { get; set; }
    public Point? TooltipAnchor { get; set; }
}

public class Tooltip
{
    public string? Content { get; set; }

    /// <summary>Leaflet direction: right, left, top, bottom, center or auto.</summary>
    public string? Direction { get; set; }

    public bool IsPermanent { get; set; }
}
