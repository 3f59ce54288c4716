// The example host: it plays the SolmeTix host's part, loading YandexMapKitModule and binding a map
// view to a map frame, then plays the user once each way and prints what the frame and the map hold.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CoreGraphics;
using SolmeTix;
using SolmeTix.Bind;
using SolmeTix.Core;
using SolmeTix.Maps.Core;
using SolmeTix.Maps.iOS.YandexMapKit;
using YandexMapKit;

// The device is played by the host: each later set of its Location is how a new position reaches
// the bound frame.
var device = new DeviceLocationService ();
Service<IViewFactory>.Register (new ViewFactory ());
Service<ILocationService>.Register (device);
// The services come first, then the module, and both before FrameBinder.Bind, which starts only
// the controllers registered by then.
new YandexMapKitModule ().RegisterServices (new CompositionBatch ());

var view = new YMKMapView (new CGRect (0, 0, 320, 480));
var map = view.MapWindow.Map;
var pins = new ObservableCollection<object> {
    new MapPinFrame { Location = new Location (55.7539, 37.6208) },
    new MapPinFrame { Location = new Location (55.7520, 37.6175) }
};
var frame = new MapFrame {
    Center = new Location (55.7558, 37.6173),
    ZoomLevel = 12,
    DataSource = pins,
    UserTrackingMode = UserTrackingMode.ShowLocation
};
frame.Click += location => Console.WriteLine ($"  frame: click at {Format (location)}");
frame.LongClick += location => Console.WriteLine ($"  frame: long click at {Format (location)}");
// Every item in pins is a MapPinFrame, so the cast holds here; an item of another type would
// throw.
frame.PinClick += pin => Console.WriteLine ($"  frame: click on the pin at {Format (((MapPinFrame)pin).Location)}");
FrameBinder.Bind (view, frame);
Show ("bound");

// Each property set is its own change, so the camera moves to the new centre first and then to the
// new zoom level.
frame.Center = new Location (59.9386, 30.3141);
frame.ZoomLevel = 14;
Show ("new centre and zoom level");

map.Tap (YMKPoint.PointWithLatitude (59.9400, 30.3200));
Show ("tap");

map.LongTap (YMKPoint.PointWithLatitude (59.9350, 30.3100));
Show ("long tap");

// Prints whether a listener on the map's objects handled the played tap on the first placemark.
Console.WriteLine ($"  handled: {map.MapObjects.Tap (map.MapObjects.Placemarks [0], map.MapObjects.Placemarks [0].Geometry)}");
Show ("tap on a pin's placemark");

((MapPinFrame)pins [0]).Location = new Location (59.9343, 30.3351);
Show ("pin moved");

pins.Add (new MapPinFrame { Location = new Location (59.9398, 30.3146) });
// Adding to the observed collection is applied through Timer.Main's scheduled actions rather than
// at once, so the step waits up to 2000 ms for none to be pending before reading the map.
System.Threading.SpinWait.SpinUntil (() => Timer.Main.Pending == 0, 2000);
Show ("pin added");

// With ShowLocation the frame takes the device's new position as its UserLocation.
device.Location = new Location (59.9311, 30.3609);
Show ("device location");

FrameBinder.Unbind (view);
// Unbind stops the controllers; the count shows what they left on the map.
Console.WriteLine ($"unbound: {map.MapObjects.Placemarks.Count} placemarks left on the map");

// Prints one line per step, the map's camera and placemarks beside the frame's centre, zoom level,
// view port and user location, so the two sides can be compared.
void Show (string step)
{
    var camera = map.CameraPosition;
    var placemarks = string.Join (" ", map.MapObjects.Placemarks.Select (placemark => FormatPoint (placemark.Geometry)));
    Console.WriteLine ($"{step}: camera {FormatPoint (camera.Target)} zoom {camera.Zoom:0.##}; " +
        $"frame centre {Format (frame.Center)} zoom level {frame.ZoomLevel} " +
        $"view port {Format (frame.ViewPort.TopLeft)}-{Format (frame.ViewPort.BottomRight)}; placemarks {placemarks}; " +
        $"user location layer {(map.UserLocationLayer.Enabled ? "on" : "off")}, user location {Format (frame.UserLocation)}");
}

static string FormatPoint (YMKPoint point)
{
    return Format (new Location (point.Latitude, point.Longitude));
}

static string Format (Location location)
{
    // An undefined location, such as Location.Unknown, prints as unknown rather than as zero
    // coordinates.
    return location.Undefined ? "unknown" : $"({location.Latitude:0.####}, {location.Longitude:0.####})";
}
