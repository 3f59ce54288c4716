/*
 * Supplies the UIView shown for each map item; the default ignores the item and map view and asks
 * the registered IViewFactory for an "annotation" view of the given style.
 */
using SolmeTix;
using UIKit;
using YandexMapKit;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
    public interface IMapFrameToYMkMapViewAdapter
    {
        UIView GetOrCreateAnnotationView(object item, string style, YMKMapView mapView);
    }

    internal sealed class DefaulMapFrameToYMKMapViewAdapter : IMapFrameToYMkMapViewAdapter
    {
        public UIView GetOrCreateAnnotationView (object item, string style, YMKMapView mapView)
        {
            return (UIView)Service<IViewFactory>.GetInstance ().CreateView (style, "annotation");
        }
    }
}
