/*
 * xUnit makes a new Host for each test and disposes it afterwards, so every test starts with newly
 * registered services, a newly loaded module and a new bound view, and leaves the process-wide
 * FrameBinder without that binding. Tests change the frame, the pins or the device location, or
 * play the map's input, and then read the map or the frame back.
 */
using System;
using System.Collections.ObjectModel;
using CoreGraphics;
using SolmeTix.Bind;
using SolmeTix.Core;
using SolmeTix.Maps.Core;
using Xunit;
using YandexMapKit;

// FrameBinder and Service<T> are process-wide: the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace SolmeTix.Maps.iOS.YandexMapKit.Tests
{
    // The host's part: loads the module, then binds a 320x480 map view to a map frame with one pin.
    public abstract class Host : IDisposable
    {
        protected readonly DeviceLocationService Device = new DeviceLocationService ();
        protected readonly YMKMapView View = new YMKMapView (new CGRect (0, 0, 320, 480));
        protected readonly MapPinFrame Pin = new MapPinFrame { Location = new Location (55.75, 37.61) };
        protected readonly ObservableCollection<object> Pins;
        protected readonly MapFrame Frame;

        protected Host ()
        {
            // Registered again for each test, replacing whatever an earlier test, such as
            // PinTests' RecordingFactory, left in the process-wide Service<T>.
            Service<IViewFactory>.Register (new ViewFactory ());
            Service<ILocationService>.Register (Device);
            new YandexMapKitModule ().RegisterServices (new CompositionBatch ());

            Pins = new ObservableCollection<object> { Pin };
            Frame = new MapFrame {
                Center = new Location (55.75, 37.62),
                ZoomLevel = 12,
                DataSource = Pins,
                UserTrackingMode = UserTrackingMode.ShowLocation
            };
            // Bind comes last, so the controllers start on a frame that already has its centre,
            // zoom level, pins and tracking mode.
            FrameBinder.Bind (View, Frame);
        }

        protected YMKMap Map { get { return View.MapWindow.Map; } }

        /// <summary>
        /// Allows 1e-5 degrees in each coordinate for floating-point error in the camera maths.
        /// </summary>
        protected static void AssertNear (double latitude, double longitude, YMKPoint point)
        {
            Assert.Equal (latitude, point.Latitude, 1e-5);
            Assert.Equal (longitude, point.Longitude, 1e-5);
        }

        /// <summary>
        /// Stops the controllers that the constructor's Bind started.
        /// </summary>
        public void Dispose ()
        {
            FrameBinder.Unbind (View);
        }
    }
}
