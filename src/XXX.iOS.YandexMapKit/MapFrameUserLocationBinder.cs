/*
 * Drives the map's user-location layer and the frame's UserLocation from the frame's
 * UserTrackingMode. None hides the layer, stops listening to the location service and resets
 * UserLocation to Unknown. Follow and ShowLocation both listen and copy each new location into the
 * frame, but only ShowLocation makes the layer visible.
 */
using SolmeTix.Core;
using SolmeTix.Bind;
using SolmeTix.Maps.Core;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
    public class MapFrameUserLocationBinder : BindingController<global::YandexMapKit.YMKMapView, SolmeTix.Maps.Core.IMapFrame>
    {
        /// <summary>
        /// True while OnLocationChanged is attached to the location service; it stops the handler
        /// being attached twice when the mode switches between Follow and ShowLocation, and tells
        /// Unbind whether to detach it.
        /// </summary>
        bool _subscribed;
        protected override void Bind()
        {
            UpdateTrackingMode ();
            SubscribeOnPropertyChanged (Frame, "UserTrackingMode", UpdateTrackingMode);
        }

        protected override void Unbind ()
        {
            if (_subscribed) {
                Service<ILocationService>.GetInstance ().LocationChanged -= OnLocationChanged;
            }
            _subscribed = false;
            base.Unbind ();
        }

        void UpdateTrackingMode()
        {
            if (Frame.UserTrackingMode == UserTrackingMode.None) {
                View.MapWindow.Map.UserLocationLayer.Enabled = false;

                if (_subscribed) {
                    Service<ILocationService>.GetInstance ().LocationChanged -= OnLocationChanged;
                }

                // Reset so the frame keeps no stale position once tracking stops.
                Frame.UserLocation = SolmeTix.Maps.Core.Location.Unknown;
                _subscribed = false;
                return;
            }

            if (!_subscribed) {
                Service<ILocationService>.GetInstance ().LocationChanged += OnLocationChanged;
            }
            _subscribed = true;

            if (Frame.UserTrackingMode == UserTrackingMode.Follow) {
                View.MapWindow.Map.UserLocationLayer.Enabled = false;
            }

            if (Frame.UserTrackingMode == UserTrackingMode.ShowLocation) {
                View.MapWindow.Map.UserLocationLayer.Enabled = true;
            }
        }

        void OnLocationChanged()
        {
            Frame.UserLocation = Service<ILocationService>.GetInstance ().Location;
        }
    }
}
