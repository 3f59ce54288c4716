/*
 * Keeps a placemark's geometry equal to its pin frame's Location, copying it once at bind time and
 * again on every "Location" property change.
 */
using SolmeTix.Maps.Core;
using Foundation;
using SolmeTix.Bind;
using UIKit;
using YandexMapKit;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
    class IMapPinFrameWithYMKPlacemarkMapObjectBinder : BindingController<YMKPlacemarkMapObject, IMapPinFrame>
    {
        protected override void Bind ()
        {
            SubscribeOnPropertyChanged (Frame, "Location", UpdateLocation);
            UpdateLocation ();
        }

        void UpdateLocation ()
        {
            View.Geometry = Frame.Location.ConvertLocation();
        }
    }
}
