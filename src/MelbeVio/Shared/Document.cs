using System.Text.Json.Serialization;

namespace MelbeVio.Shared;

public class Document
{
    public string Name { get; set; } = "";
    public int Year { get; set; }
    public string Link { get; set; } = "";
    public string FileName { get; set; } = "";

    // Download state of the documents page; never sent.
    [JsonIgnore] public bool IsDownloading { get; set; }
}
