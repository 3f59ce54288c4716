/*
 * Checks the map state that exists before the test body runs, then unbinds the view and fires a
 * map tap and a device location change, expecting neither to reach the frame and the placemark to
 * be removed.
 */
using SolmeTix.Bind;
using SolmeTix.Maps.Core;
using Xunit;
using YandexMapKit;

namespace SolmeTix.Maps.iOS.YandexMapKit.Tests
{
    // The module's registration makes FrameBinder start its three binders, and Unbind stops them.
    public class LoadModuleTests : Host
    {
        [Fact]
        public void BindStartsTheBindersAndUnbindStopsThem ()
        {
            AssertNear (55.75, 37.62, Map.CameraPosition.Target);
            Assert.Equal (12, Map.CameraPosition.Zoom, 1e-3);
            Assert.True (Map.UserLocationLayer.Enabled);
            var placemark = Assert.Single (Map.MapObjects.Placemarks);
            AssertNear (55.75, 37.61, placemark.Geometry);
            Assert.Same (Pin, FrameBinder.GetBindedFrame (placemark));

            // Everything after this call tests the unbound state, so the click handler is attached
            // only afterwards.
            FrameBinder.Unbind (View);
            var clicks = 0;
            Frame.Click += location => clicks++;
            Map.Tap (YMKPoint.PointWithLatitude (1, 2));
            Device.Location = new Location (1, 2);

            Assert.Empty (Map.MapObjects.Placemarks);
            Assert.Null (FrameBinder.GetBindedFrame (placemark));
            Assert.Equal (0, clicks);
            // Undefined shows that the location set on the device did not reach the frame.
            Assert.True (Frame.UserLocation.Undefined);
        }
    }
}
