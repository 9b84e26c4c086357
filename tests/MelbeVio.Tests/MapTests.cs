/*
 * Tests the Map page against stubbed JavaScript: the wake lock, the geolocation watch, Leaflet map
 * creation, the bus marker, and storing each received position in LastPositions. A position is
 * stored and shown even when it arrives before Leaflet has answered.
 */
using Blazor.Geolocation.WebAssembly;
using Bunit;
using MelbeVio.Client.Pages;
using TimeToFly.Blazor.Leaflet.Models;

namespace MelbeVio.Tests;

public class MapTests : AppTest
{
    [Fact]
    public void KeepsTheScreenOnAndWatchesThePosition()
    {
        SignIn("driver");
        // eval is stubbed to return true for any arguments.
        JSInterop.Setup<bool>("eval", _ => true).SetResult(true);
        Render<Map>();
        // The wake lock is requested for the screen. The watch's fourth argument holds the options
        // with high accuracy enabled.
        Assert.Equal("screen", JSInterop.Invocations["navigator.wakeLock.request"].Single().Arguments[0]);
        Assert.True(((PositionOptions)JSInterop.Invocations["stubGeolocation.watchPosition"].Single().Arguments[3]!).EnableHighAccuracy);
    }

    [Fact]
    public void ShowsAMapWithTheBusMarker()
    {
        SignIn("driver");
        var page = Render<Map>();
        // The single marker's tooltip carries the driver's name.
        page.WaitForAssertion(() => Assert.Equal("Alex", ((Marker)JSInterop.Invocations["stubLeaflet.addMarker"].Single().Arguments[1]!).Tooltip!.Content));
        // The arguments after the first one to create are the zoom-like 12f and true.
        Assert.Equal([12f, true], JSInterop.Invocations["stubLeaflet.create"].Single().Arguments.Skip(1));
    }

    [Fact]
    public void SharesEachPositionAndShowsIt()
    {
        SignIn("driver");
        var page = Render<Map>();
        page.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations["stubLeaflet.addMarker"]));
        // OnPositionReceived is called directly, standing in for the geolocation callback.
        page.InvokeAsync(() => page.Instance.OnPositionReceived(new GeolocationPosition { Coords = { Latitude = 46.68, Longitude = 7.86 } }));
        // The position is stored as JSON, so latitude is read from coords.
        Eventually(() => Assert.Equal(46.68, Read(s => s.LastPositions[User.Id]).GetProperty("coords").GetProperty("latitude").GetDouble()));
        page.WaitForAssertion(() => Assert.Contains("\"latitude\": 46.68", page.Find("code").TextContent));
        // The existing marker is moved through updateShape, with the latitude held as a float.
        Assert.Equal(46.68f, ((Marker)JSInterop.Invocations["stubLeaflet.updateShape"].Single().Arguments[1]!).Position.Lat);
    }

    [Fact]
    public void SharesAPositionThatArrivesBeforeTheMapIsReady()
    {
        SignIn("driver");
        // Leaflet has not answered yet, so the map has no marker.
        JSInterop.SetupVoid("stubLeaflet.create", _ => true);
        var page = Render<Map>();
        page.InvokeAsync(() => page.Instance.OnPositionReceived(new GeolocationPosition { Coords = { Latitude = 46.68, Longitude = 7.86 } }));
        Eventually(() => Assert.Equal(46.68, Read(s => s.LastPositions[User.Id]).GetProperty("coords").GetProperty("latitude").GetDouble()));
        // The position is shown even though no marker exists yet.
        page.WaitForAssertion(() => Assert.Contains("\"latitude\": 46.68", page.Find("code").TextContent));
    }
}
