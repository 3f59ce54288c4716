/*
 * Keeps a YMKMapView and its map frame in step both ways. Bind pushes the frame's center, zoom and
 * items into the map, then listens to frame property changes, DataSource collection events and the
 * map's camera, input and tap events. Frame edits move the camera or rebuild placemarks. Finished
 * camera moves write center, zoom, aspect and viewport back to the frame, and taps become frame
 * click calls. Unbind detaches these listeners and clears every placemark.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using SolmeTix;
using SolmeTix.Bind;
using SolmeTix.Maps.Core;
using Foundation;
using UIKit;
using System.Runtime.InteropServices;
using YandexMapKit;
using YandexRuntime;
using CoreGraphics;
using CoreLocation;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
	public class MapFrameWithYMKMapViewBinder : BindingController<YMKMapView, IMapFrame>
	{
        /// <summary>
        /// One placemark per data item, keyed by the item itself, so items need stable equality and
        /// hashing; null until the first UpdateMapItems and again after Unbind.
        /// </summary>
        Dictionary<object, YMKPlacemarkMapObject> _mapObjects;
        /// <summary>
        /// Lets ClearMapObject find the view created for a placemark so that view's binding is
        /// released too.
        /// </summary>
        Dictionary<YMKPlacemarkMapObject, UIView> _mapObjectViews = new Dictionary<YMKPlacemarkMapObject, UIView>();
        IMapFrameToYMkMapViewAdapter _adapter;
        INotifyCollectionChanged _dataSource;

        /// <summary>
        /// Set while a collection-driven refresh is queued; further changes in the meantime add
        /// nothing, because the queued UpdateMapItems reads the whole DataSource anyway.
        /// </summary>
        bool _refreshSheduled; 

        CameraListener _cameraListener;
        InputListener _inputListener;
        TapListener _tapListener;

        YMKMap Map{ get { return View.MapWindow.Map; } }

        protected override void Bind()
        {
            // A frame may supply its own view adapter through As; otherwise views come from the
            // IViewFactory lookup.
            _adapter = Frame.As<IMapFrameToYMkMapViewAdapter> () ?? new DefaulMapFrameToYMKMapViewAdapter();
            Frame.HeightToWidthAspect = View.Frame.Height / View.Frame.Width;

            FollowDataSource ();

            // Not animated, so the map opens at the frame's position instead of flying to it.
            UpdateCenter (false);
            UpdateZoomLevel(false);
            UpdateMapItems ();

            Map.AddCameraListenerWithCameraListener(_cameraListener = new CameraListener (this));
            Map.AddInputListenerWithInputListener(_inputListener = new InputListener (this));
            Map.MapObjects.AddTapListenerWithTapListener(_tapListener = new TapListener (this));

            (Frame as INotifyPropertyChanged).PropertyChanged += OnFramePropertyChanged;
        }

        protected override void Unbind ()
        {
            Map.RemoveCameraListenerWithCameraListener (_cameraListener);
            Map.RemoveInputListenerWithInputListener (_inputListener);
            Map.MapObjects.RemoveTapListenerWithTapListener (_tapListener);

            (Frame as INotifyPropertyChanged).PropertyChanged -= OnFramePropertyChanged;

            if (_dataSource != null) {
                _dataSource.CollectionChanged -= OnFrameItemsCollectionChanged;
            }

            // Each placemark leaves the map and loses its bindings; nulling the dictionary makes a
            // later Bind start from an empty set.
            if (_mapObjects != null) {
                foreach (var item in _mapObjects.Values) {
                    ClearMapObject (item);
                }
                _mapObjects = null;
            }

            base.Unbind ();
        }

        // Moves the collection handler from the collection it is on to the frame's current DataSource.
        void FollowDataSource ()
        {
            if (_dataSource != null) {
                _dataSource.CollectionChanged -= OnFrameItemsCollectionChanged;
            }
            _dataSource = Frame.DataSource as INotifyCollectionChanged;
            if (_dataSource != null) {
                _dataSource.CollectionChanged += OnFrameItemsCollectionChanged;
            }
        }

        void OnFrameItemsCollectionChanged (object sender, NotifyCollectionChangedEventArgs args)
        {
            if (_refreshSheduled) {
                return;
            }
            _refreshSheduled = true;
            // Runs after a delay of 10 on the main timer, and only if the binder is still bound
            // and no direct UpdateMapItems call has cleared the flag meanwhile.
            Timer.Main.SheduleAction(() => {
                if (!IsBinded) {
                    return;
                }
                if (_refreshSheduled) {
                    UpdateMapItems ();
                }                
            }, 10);
        }

        public void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // For "DataSource" the collection handler moves to the new source first, then
            // placemarks are rebuilt against it.
            switch (args.PropertyName) {
                case "Center":
                    UpdateCenter (true);
                    break;
                case "ZoomLevel":
                    UpdateZoomLevel (true);
                    break;
                case "DataSource":
                    FollowDataSource ();
                    UpdateMapItems ();
                    break;
                case "ViewPort":
                    View.SetRegion (Frame.ViewPort.TopLeft, Frame.ViewPort.BottomRight, true);
                    break;
                default:
                    break;
            }            
        }

        /// <summary>
        /// The PropertyChanged handler is detached during these writes so that setting Center,
        /// ZoomLevel and ViewPort does not echo back into UpdateCenter, UpdateZoomLevel or
        /// SetRegion and start another camera move.
        /// </summary>
        void UpdateMapFrame()
        {
            (Frame as INotifyPropertyChanged).PropertyChanged -= OnFramePropertyChanged;

            Frame.Center = new SolmeTix.Maps.Core.Location (
                Map.CameraPosition.Target.Latitude,
                Map.CameraPosition.Target.Longitude);

            // The integer zoom comes from GetZoomLevel, which estimates it from the visible
            // longitude span.
            Frame.ZoomLevel = (int)(((double)View.GetZoomLevel () / Map.MaxZoom) * Map.MaxZoom);
            Frame.HeightToWidthAspect = View.Frame.Height / View.Frame.Width;

            UpdateViewPort ();

            (Frame as INotifyPropertyChanged).PropertyChanged += OnFramePropertyChanged;
        }


        /// <summary>
        /// Moves the camera target to Frame.Center, keeping the current zoom, azimuth and tilt; it
        /// does nothing when the camera already sits exactly on that point or the center is
        /// undefined.
        /// </summary>
        public void UpdateCenter(bool animated)
        {
            if (IsCenterEquals ()) {
                return;
            }

            if (Frame.Center.Undefined) {
                return;
            }

            if (animated) {
                Map.MoveWithCameraPosition (YMKCameraPosition.CameraPositionWithTarget (YMKPoint.PointWithLatitude (Frame.Center.Latitude, Frame.Center.Longitude), Map.CameraPosition.Zoom, Map.CameraPosition.Azimuth, Map.CameraPosition.Tilt),
                    YMKAnimation.AnimationWithType (YMKAnimationType.Smooth, 1.0f),
                    OnCamera
                );
            }
            else {
                Map.MoveWithCameraPosition (YMKCameraPosition.CameraPositionWithTarget (YMKPoint.PointWithLatitude (Frame.Center.Latitude, Frame.Center.Longitude), Map.CameraPosition.Zoom, Map.CameraPosition.Azimuth, Map.CameraPosition.Tilt));
            }
        }

        /// <summary>
        /// Completion callback for animated moves; its result is unused, and the frame is updated
        /// through CameraListener instead.
        /// </summary>
        void OnCamera(bool _)
        {

        }

        /// <summary>
        /// With an undefined Frame.Center the current camera target is used, so only the zoom
        /// changes.
        /// </summary>
        public void UpdateZoomLevel(bool animated)
        {
            var zoomLevel = (int)(((double)Frame.ZoomLevel / Map.MaxZoom) * Map.MaxZoom);
            View.SetRegion (Frame.Center.Undefined ? Map.CameraPosition.Target.ConvertLocation () : Frame.Center, zoomLevel, animated);
        }

        public void UpdateViewPort()
        {
            var vr = Map.VisibleRegion;
            Frame.ViewPort = new LocationRect (vr.TopLeft.ConvertLocation (), vr.BottomRight.ConvertLocation ());
        }

        public void UpdateMapItems()
        {
            // Cleared before any early return, so the flag never stays set and blocks later
            // collection refreshes.
            _refreshSheduled = false;

            if (!IsBinded) {
                return;
            }

            if (_mapObjects == null) {
                _mapObjects = new Dictionary<object, YMKPlacemarkMapObject> ();
            }

            if (Frame.DataSource == null) {
                if (_mapObjects.Count == 0) {
                    return;
                }
                foreach (var item in _mapObjects.Values) {
                    ClearMapObject (item);
                }
                _mapObjects.Clear ();
                return;
            }

            // removeItems starts as a copy of all mapped items and loses each one still in the
            // source; newItems collects the unmapped ones. Example: mapped {A, B} and source {B,
            // C} leave removeItems {A} and newItems {C}, so A's placemark is cleared, B's kept and
            // C gets a new one.
            var newItems = new List<object> ();
            var removeItems = new Dictionary<object, YMKPlacemarkMapObject> (_mapObjects);
            foreach (var item in Frame.DataSource) {
                if (_mapObjects.ContainsKey (item)) {
                    removeItems.Remove (item);
                } else {                    
                    newItems.Add (item);
                }
            }

            if (removeItems.Count != 0) {
                foreach (var item in removeItems.Keys) {
                    var mapObject = _mapObjects [item];
                    ClearMapObject (mapObject);
                    _mapObjects.Remove (item);
                }
            }

            if (newItems.Count != 0) {
                foreach (var item in newItems) {
                    var style = Frame.GetItemType (item);
                    var view = _adapter.GetOrCreateAnnotationView (item, style, View);
                    // The placemark starts at (0, 0) showing the adapter's view; its real position
                    // is expected from the item binding made next, such as the IMapPinFrame binder
                    // setting Geometry from Location.
                    var mapObject = Map.MapObjects.AddPlacemarkWithPoint (YMKPoint.PointWithLatitude (0, 0), new YRTViewProvider (view, false));

                    // Binding the placemark to the item lets TapListener map a tapped placemark
                    // back to it through GetBindedFrame.
                    FrameBinder.Bind (mapObject, item);
                    FrameBinder.Bind (view, item);
                    _mapObjects [item] = mapObject;
                    _mapObjectViews [mapObject] = view;
                }
            }
        }

        /// <summary>
        /// The view is looked up in _mapObjectViews before its entry is removed, and the placemark
        /// is disposed only after it has left the map and its binding.
        /// </summary>
        void ClearMapObject(YMKPlacemarkMapObject mapObject)
        {
            Map.MapObjects.RemoveWithMapObject (mapObject);

            FrameBinder.Unbind (mapObject);
            FrameBinder.Unbind (_mapObjectViews [mapObject]);
            _mapObjectViews.Remove (mapObject);

            mapObject.Dispose();
        }

        /// <summary>
        /// Exact floating-point comparison; an undefined center never counts as equal.
        /// </summary>
        bool IsCenterEquals()
        {
            if (Frame.Center.Undefined) {
                return false;
            }

            return (Map.CameraPosition.Target.Latitude == Frame.Center.Latitude &&
                       Map.CameraPosition.Target.Longitude == Frame.Center.Longitude);
        }

        class CameraListener : YMKMapCameraListener
        {
            readonly MapFrameWithYMKMapViewBinder _contr;

            public CameraListener(MapFrameWithYMKMapViewBinder contr)
            {
                _contr = contr;
            }

            /// <summary>
            /// Only finished moves are forwarded, so the frame is updated once per gesture or
            /// animation rather than at every intermediate camera position.
            /// </summary>
            public override void CameraPosition (YMKMap map, YMKCameraPosition cameraPosition, YMKCameraUpdateSource cameraUpdateSource, bool finished)
            {
                if (finished) {
                    _contr.UpdateMapFrame();
                }
            }
        }

        class InputListener : YMKMapInputListener
        {
            readonly MapFrameWithYMKMapViewBinder _contr;

            public InputListener(MapFrameWithYMKMapViewBinder contr)
            {
                _contr = contr;
            }

            public override void OnMapLongTapWithMap (YMKMap map, YMKPoint point)
            {
                _contr.Frame.MapLongClick (point.ConvertLocation ());
            }
            public override void OnMapTapWithMap (YMKMap map, YMKPoint point)
            {
                _contr.Frame.MapClick (point.ConvertLocation ());
            }
        }

        class TapListener : YMKMapObjectTapListener
        {
            readonly MapFrameWithYMKMapViewBinder _contr;

            public TapListener(MapFrameWithYMKMapViewBinder contr)
            {
                _contr = contr;
            }

            /// <summary>
            /// Returns true, marking the tap handled, after telling the frame which item's pin was
            /// tapped; placemarks with no bound frame return false.
            /// </summary>
            public override bool OnMapObjectTapWithMapObject (YMKMapObject mapObject, YMKPoint point)
            {
                var boundFrame = FrameBinder.GetBindedFrame (mapObject);
                if (boundFrame == null) {
                    return false;
                }

                _contr.Frame.MapPinClick (boundFrame);

                return true;
            }
        }
    }
}
