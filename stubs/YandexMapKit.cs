// Stand-in for Yandex MapKit for iOS (YandexMapKit, YandexRuntime), a native map renderer that
// can't be had here. It draws nothing: YMKMap keeps the map's state (camera, placemarks, listeners,
// user location layer), moves its camera over Web Mercator, and lets the host play the user's taps.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using UIKit;
using YandexRuntime;

namespace YandexRuntime
{
    public class YRTViewProvider
    {
        public YRTViewProvider (UIView view, bool cacheable)
        {
            View = view;
        }

        public UIView View { get; }
    }
}

namespace YandexMapKit
{
    public record YMKPoint (double Latitude, double Longitude)
    {
        public static YMKPoint PointWithLatitude (double latitude, double longitude) => new YMKPoint (latitude, longitude);
    }

    public record YMKBoundingBox (YMKPoint SouthWest, YMKPoint NorthEast)
    {
        public static YMKBoundingBox BoundingBoxWithSouthWest (YMKPoint southWest, YMKPoint northEast) => new YMKBoundingBox (southWest, northEast);
    }

    public record YMKCameraPosition (YMKPoint Target, float Zoom, float Azimuth, float Tilt)
    {
        public static YMKCameraPosition CameraPositionWithTarget (YMKPoint target, float zoom, float azimuth, float tilt) =>
            new YMKCameraPosition (target, zoom, azimuth, tilt);
    }

    public enum YMKAnimationType
    {
        Smooth
    }

    // Nothing is drawn, so a move takes no time whatever its animation.
    public class YMKAnimation
    {
        public static YMKAnimation AnimationWithType (YMKAnimationType type, float duration) => new YMKAnimation ();
    }

    public enum YMKCameraUpdateSource
    {
        Application
    }

    public record YMKVisibleRegion (YMKPoint TopLeft, YMKPoint TopRight, YMKPoint BottomLeft, YMKPoint BottomRight);

    public abstract class YMKMapCameraListener
    {
        public abstract void CameraPosition (YMKMap map, YMKCameraPosition cameraPosition, YMKCameraUpdateSource cameraUpdateSource, bool finished);
    }

    public abstract class YMKMapInputListener
    {
        public abstract void OnMapTapWithMap (YMKMap map, YMKPoint point);
        public abstract void OnMapLongTapWithMap (YMKMap map, YMKPoint point);
    }

    public abstract class YMKMapObjectTapListener
    {
        public abstract bool OnMapObjectTapWithMapObject (YMKMapObject mapObject, YMKPoint point);
    }

    public class YMKMapObject : Foundation.NSObject
    {
    }

    public class YMKPlacemarkMapObject : YMKMapObject
    {
        public YMKPoint Geometry { get; set; }
        public UIView View { get; init; }
    }

    public class YMKMapObjectCollection
    {
        readonly List<YMKPlacemarkMapObject> _placemarks = new List<YMKPlacemarkMapObject> ();
        readonly List<YMKMapObjectTapListener> _tapListeners = new List<YMKMapObjectTapListener> ();

        public IReadOnlyList<YMKPlacemarkMapObject> Placemarks => _placemarks;

        public YMKPlacemarkMapObject AddPlacemarkWithPoint (YMKPoint point, YRTViewProvider view)
        {
            var placemark = new YMKPlacemarkMapObject { Geometry = point, View = view.View };
            _placemarks.Add (placemark);
            return placemark;
        }

        public void RemoveWithMapObject (YMKPlacemarkMapObject mapObject) => _placemarks.Remove (mapObject);

        public void AddTapListenerWithTapListener (YMKMapObjectTapListener listener) => _tapListeners.Add (listener);

        public void RemoveTapListenerWithTapListener (YMKMapObjectTapListener listener) => _tapListeners.Remove (listener);

        // The user's tap on one of the collection's objects, played by the host: handled or not.
        public bool Tap (YMKMapObject mapObject, YMKPoint point) =>
            _tapListeners.ToArray ().Any (listener => listener.OnMapObjectTapWithMapObject (mapObject, point));
    }

    public class YMKUserLocationLayer
    {
        public bool Enabled { get; set; }
    }

    public class YMKMapWindow (YMKMap map)
    {
        public YMKMap Map { get; } = map;
    }

    public class YMKMapView : UIView
    {
        public YMKMapView (CGRect frame) : base (frame)
        {
            MapWindow = new YMKMapWindow (new YMKMap (this));
        }

        public YMKMapWindow MapWindow { get; }
    }

    public class YMKMap (UIView view)
    {
        // The camera and input listeners, in the order they were added.
        readonly List<object> _listeners = new List<object> ();

        public YMKCameraPosition CameraPosition { get; private set; } = new YMKCameraPosition (new YMKPoint (0, 0), 0, 0, 0);
        public float MaxZoom => 21;
        public YMKMapObjectCollection MapObjects { get; } = new YMKMapObjectCollection ();
        public YMKUserLocationLayer UserLocationLayer { get; } = new YMKUserLocationLayer ();

        public void AddCameraListenerWithCameraListener (YMKMapCameraListener listener) => _listeners.Add (listener);
        public void RemoveCameraListenerWithCameraListener (YMKMapCameraListener listener) => _listeners.Remove (listener);
        public void AddInputListenerWithInputListener (YMKMapInputListener listener) => _listeners.Add (listener);
        public void RemoveInputListenerWithInputListener (YMKMapInputListener listener) => _listeners.Remove (listener);

        T[] Listeners<T> () => _listeners.OfType<T> ().ToArray ();

        public void MoveWithCameraPosition (YMKCameraPosition position) => MoveWithCameraPosition (position, null, null);

        // The camera is where it is sent at once, so each move ends (finished) as it starts.
        public void MoveWithCameraPosition (YMKCameraPosition position, YMKAnimation animation, Action<bool> callback)
        {
            CameraPosition = position;
            Array.ForEach (Listeners<YMKMapCameraListener> (), listener => listener.CameraPosition (this, position, YMKCameraUpdateSource.Application, true));
            callback?.Invoke (true);
        }

        // Web Mercator in fractions of the world (x east, y south); at zoom z the world is 2^(9 + z)
        // points wide, the scale of the module's own Mercator pixel space.
        static double X (double longitude) => (longitude + 180) / 360;

        static double Y (double latitude) => 0.5 - Math.Log (Math.Tan (Math.PI / 4 + latitude * Math.PI / 360)) / (2 * Math.PI);

        static YMKPoint Point (double y, double x) => new YMKPoint (Math.Atan (Math.Sinh (Math.PI * (1 - 2 * y))) * 180 / Math.PI, x * 360 - 180);

        // Centres the box at the largest zoom at which it fits the view. The box runs north from its
        // south-west corner to its north-east one, and east, across the antimeridian if need be.
        public YMKCameraPosition CameraPositionWithBoundingBox (YMKBoundingBox box)
        {
            double x1 = X (box.SouthWest.Longitude), x2 = X (box.NorthEast.Longitude);
            double y1 = Y (box.SouthWest.Latitude), y2 = Y (box.NorthEast.Latitude);
            if (y2 > y1) {
                throw new ArgumentException ("The box's south-west corner is north of its north-east one.");
            }
            var width = x2 < x1 ? x2 + 1 - x1 : x2 - x1;
            var fit = Math.Min (view.Bounds.Width / width, view.Bounds.Height / (y1 - y2));
            var zoom = Math.Min (Math.Log2 (fit) - 9, MaxZoom);
            return new YMKCameraPosition (Point ((y1 + y2) / 2, (x1 + width / 2) % 1), (float)zoom, 0, 0);
        }

        // The view's rectangle around the camera target at the camera zoom.
        public YMKVisibleRegion VisibleRegion {
            // Azimuth and tilt are ignored here, so the region is always an upright rectangle; in
            // MapKit a rotated or tilted camera gives other corners.
            get {
                var world = Math.Pow (2, 9 + CameraPosition.Zoom);
                double x = X (CameraPosition.Target.Longitude), y = Y (CameraPosition.Target.Latitude);
                double halfWidth = view.Bounds.Width / world / 2, halfHeight = view.Bounds.Height / world / 2;
                return new YMKVisibleRegion (Point (y - halfHeight, x - halfWidth), Point (y - halfHeight, x + halfWidth),
                    Point (y + halfHeight, x - halfWidth), Point (y + halfHeight, x + halfWidth));
            }
        }

        // The user's part, played by the host: a tap, a long tap.
        public void Tap (YMKPoint point) => Array.ForEach (Listeners<YMKMapInputListener> (), listener => listener.OnMapTapWithMap (this, point));

        public void LongTap (YMKPoint point) => Array.ForEach (Listeners<YMKMapInputListener> (), listener => listener.OnMapLongTapWithMap (this, point));
    }
}
