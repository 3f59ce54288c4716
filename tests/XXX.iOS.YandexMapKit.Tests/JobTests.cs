/*
 * These tests check the module's two-way binding on a fresh Host. Frame properties move the map's
 * camera, and a camera move writes back the centre, zoom level, aspect and view port. Pin
 * collections become placemarks, the map's played taps become frame events, and the tracking mode
 * drives the user location layer. Changes to an observable collection apply only after
 * Timer.Main's scheduled actions, so those tests spin until none is pending, while every other
 * change is checked at once.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CoreGraphics;
using SolmeTix.Bind;
using SolmeTix.Maps.Core;
using UIKit;
using Xunit;
using YandexMapKit;

namespace SolmeTix.Maps.iOS.YandexMapKit.Tests
{
    // The frame moves the map.
    public class FrameMovesMapTests : Host
    {
        [Fact]
        public void CentreZoomLevelAndViewPortMoveTheCamera ()
        {
            Frame.Center = new Location (59.94, 30.31);
            AssertNear (59.94, 30.31, Map.CameraPosition.Target);
            Frame.ZoomLevel = 15;
            Assert.Equal (15, Map.CameraPosition.Zoom, 1e-3);
            AssertNear (59.94, 30.31, Map.CameraPosition.Target);

            // On the map this box is taller than the 320x480 view: it fills the view's height.
            Frame.ViewPort = new LocationRect (new Location (60, 30), new Location (59, 31));
            // Worked numbers: near 59.5° one degree of latitude spans about 1/cos 59.5° ≈ 1.97
            // times one degree of longitude on Mercator. That is taller than the view's 480/320 =
            // 1.5, so the height sets the zoom.
            var region = Map.VisibleRegion;
            Assert.Equal (60, region.TopLeft.Latitude, 1e-5);
            Assert.Equal (59, region.BottomRight.Latitude, 1e-5);
            // The target sits at the box's middle longitude, (30 + 31) / 2.
            Assert.Equal (30.5, Map.CameraPosition.Target.Longitude, 1e-5);
            // With the height fitted, the view is wider than the box, so its west edge lies west
            // of 30.
            Assert.True (region.TopLeft.Longitude < 30);
        }

        [Fact]
        public void AnUndefinedCentreLeavesTheCameraAlone ()
        {
            var camera = Map.CameraPosition;
            Frame.Center = Location.Unknown;
            // The same instance means the undefined centre caused no camera move at all.
            Assert.Same (camera, Map.CameraPosition);
            Frame.ZoomLevel = 14;
            // The zoom change keeps the target of the centre set in Host.
            AssertNear (55.75, 37.62, Map.CameraPosition.Target);
            Assert.Equal (14, Map.CameraPosition.Zoom, 1e-3);
        }
    }

    // The map moves the frame.
    public class MapMovesFrameTests : Host
    {
        [Fact]
        public void TheSettledCameraMovesTheFrameWithNoEcho ()
        {
            // Zeroed first, so the 1.5 below can only come from the camera move: 480 / 320 for the
            // host's view.
            Frame.HeightToWidthAspect = 0;
            Map.MoveWithCameraPosition (YMKCameraPosition.CameraPositionWithTarget (YMKPoint.PointWithLatitude (48.85, 2.35), 10.4f, 0, 0));

            Assert.Equal (new Location (48.85, 2.35), Frame.Center);
            // The fractional camera zoom 10.4 becomes the integer zoom level 10.
            Assert.Equal (10, Frame.ZoomLevel);
            Assert.Equal (1.5, Frame.HeightToWidthAspect);
            AssertNear (Frame.ViewPort.TopLeft.Latitude, Frame.ViewPort.TopLeft.Longitude, Map.VisibleRegion.TopLeft);
            AssertNear (Frame.ViewPort.BottomRight.Latitude, Frame.ViewPort.BottomRight.Longitude, Map.VisibleRegion.BottomRight);
            // Had the frame's new zoom level come back to the map, the camera would be at zoom 10.
            Assert.Equal (10.4f, Map.CameraPosition.Zoom);
        }
    }

    // Pins and their location.
    public class PinTests : Host
    {
        /// <summary>
        /// Hands out one shared view and records the style and kind it was asked for.
        /// </summary>
        class RecordingFactory : IViewFactory
        {
            public readonly UIView View = new UIView (default (CGRect));
            public string Asked;

            public object CreateView (string style, string kind)
            {
                Asked = style + " " + kind;
                return View;
            }
        }

        class AdapterFrame : MapFrame, IMapFrameToYMkMapViewAdapter
        {
            public readonly UIView View = new UIView (default (CGRect));

            public UIView GetOrCreateAnnotationView (object item, string style, YMKMapView mapView) => View;
        }

        [Fact]
        public void CollectionChangesApplyAfterTheTimer ()
        {
            var factory = new RecordingFactory ();
            // Replaces the Host's factory in the process-wide Service; the next test's Host
            // registers a plain one again.
            Service<IViewFactory>.Register (factory);
            var added = new MapPinFrame { Location = new Location (1, 2) };
            Pins.Add (added);
            Pins.Remove (Pin);
            // Collection changes are applied by scheduled actions, so this waits up to 2000 ms for
            // them; SpinUntil returns false on timeout.
            Assert.True (SpinWait.SpinUntil (() => Timer.Main.Pending == 0, 2000));

            var placemark = Assert.Single (Map.MapObjects.Placemarks);
            // The style is the item's type name, from MapFrame.GetItemType, followed by the kind
            // annotation.
            Assert.Equal ("MapPinFrame annotation", factory.Asked);
            Assert.Same (factory.View, placemark.View);
            // Each placemark is bound, as a view, to its pin frame.
            Assert.Same (added, FrameBinder.GetBindedFrame (placemark));
            AssertNear (1, 2, placemark.Geometry);
        }

        [Fact]
        public void ANewDataSourceAppliesAtOnceAndNullClears ()
        {
            // A plain array is applied whole when the property is set, and an item that is not a
            // pin frame still gets a placemark, at (0, 0).
            Frame.DataSource = new object[] { Pin, "no pin" };
            Assert.Equal (2, Map.MapObjects.Placemarks.Count);
            AssertNear (55.75, 37.61, Map.MapObjects.Placemarks [0].Geometry);
            AssertNear (0, 0, Map.MapObjects.Placemarks [1].Geometry);

            Frame.DataSource = null;
            Assert.Empty (Map.MapObjects.Placemarks);

            // The new collection is observed: an item added after it was set appears once the
            // timer has run.
            var pins = new ObservableCollection<object> ();
            Frame.DataSource = pins;
            pins.Add (Pin);
            Assert.True (SpinWait.SpinUntil (() => Timer.Main.Pending == 0, 2000));
            Assert.Single (Map.MapObjects.Placemarks);
        }

        [Fact]
        public void AFrameThatIsItsOwnAdapterSuppliesTheViews ()
        {
            var frame = new AdapterFrame { DataSource = new[] { Pin } };
            var view = new YMKMapView (new CGRect (0, 0, 320, 480));
            // A second view bound to its own frame; it is unbound at the end because Host's
            // Dispose unbinds only View.
            FrameBinder.Bind (view, frame);
            Assert.Same (frame.View, Assert.Single (view.MapWindow.Map.MapObjects.Placemarks).View);
            FrameBinder.Unbind (view);
        }

        [Fact]
        public void APlacemarkFollowsItsPinsLocation ()
        {
            // A pin's own location change moves its placemark at once, with no wait on the timer.
            Pin.Location = new Location (1, 2);
            AssertNear (1, 2, Assert.Single (Map.MapObjects.Placemarks).Geometry);
        }
    }

    // Map input.
    public class MapInputTests : Host
    {
        [Fact]
        public void TapsReachTheFrameAndOnlyBoundObjectsAreHandled ()
        {
            Location clicked = default, longClicked = default;
            object pinClicked = null;
            Frame.Click += location => clicked = location;
            Frame.LongClick += location => longClicked = location;
            Frame.PinClick += pin => pinClicked = pin;

            Map.Tap (YMKPoint.PointWithLatitude (1, 2));
            Map.LongTap (YMKPoint.PointWithLatitude (3, 4));
            var placemark = Map.MapObjects.Placemarks [0];
            Assert.True (Map.MapObjects.Tap (placemark, placemark.Geometry));
            Assert.Equal (new Location (1, 2), clicked);
            Assert.Equal (new Location (3, 4), longClicked);
            Assert.Same (Pin, pinClicked);

            pinClicked = null;
            // A placemark the module never added is not handled, and no pin click is raised.
            Assert.False (Map.MapObjects.Tap (new YMKPlacemarkMapObject (), placemark.Geometry));
            Assert.Null (pinClicked);
        }
    }

    // User location.
    public class UserLocationTests : Host
    {
        [Fact]
        public void TrackingModesDriveTheLayerAndTheListening ()
        {
            // ShowLocation, set in Host, turns the user location layer on and passes each device
            // location to the frame.
            Assert.True (Map.UserLocationLayer.Enabled);
            Device.Location = new Location (1, 2);
            Assert.Equal (new Location (1, 2), Frame.UserLocation);

            // Follow turns the layer off, but the frame still gets the device location.
            Frame.UserTrackingMode = UserTrackingMode.Follow;
            Device.Location = new Location (3, 4);
            Assert.False (Map.UserLocationLayer.Enabled);
            Assert.Equal (new Location (3, 4), Frame.UserLocation);

            // None turns off both the layer and the listening, and the frame's user location
            // returns to Location.Unknown.
            Frame.UserTrackingMode = UserTrackingMode.None;
            Device.Location = new Location (5, 6);
            Assert.False (Map.UserLocationLayer.Enabled);
            Assert.Equal (Location.Unknown, Frame.UserLocation);
        }
    }
}
