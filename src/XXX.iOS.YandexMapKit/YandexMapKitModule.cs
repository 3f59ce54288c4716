/*
 * Registers the library's three binding controllers with the composition batch, each through a
 * factory lambda that constructs a new controller: the map view binder, the user-location binder
 * and the pin-to-placemark binder.
 */
using System.Dynamic;
using Foundation;
using YandexMapKit;
using SolmeTix;
using SolmeTix.Maps.Core;
using UIKit;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
    public class YandexMapKitModule : Module
    {
        public override void RegisterServices (ICompositionBatch batch)
        {
            batch.RegisterController (() => new MapFrameWithYMKMapViewBinder ());
            batch.RegisterController (() => new MapFrameUserLocationBinder());
                        
            batch.RegisterController(() => new IMapPinFrameWithYMKPlacemarkMapObjectBinder());
        }
    }
}
