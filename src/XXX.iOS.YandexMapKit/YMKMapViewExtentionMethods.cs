/*
 * Converts between Core locations and MapKit points and moves a YMKMapView to a corner-defined
 * region or to a center plus zoom level. The zoom variant goes through a spherical Mercator pixel
 * space where zoom 20 means one screen point per pixel unit: it turns the center into pixel
 * coordinates, spans the view size scaled by 2^(20 - zoom), and converts the corners back into a
 * bounding box. GetZoomLevel applies the inverse to the visible longitude span.
 */
using System;
using SolmeTix.Maps.Core;
using CoreGraphics;
using CoreLocation;
using UIKit;
using YandexMapKit;

namespace SolmeTix.Maps.iOS.YandexMapKit
{
    internal static class YMKMapViewExtentionMethods
    {
        /// <summary>
        /// In pixel space longitude 0 and latitude 0 both map to MERCATOR_OFFSET, and longitude 180
        /// maps to twice it, since MERCATOR_OFFSET equals MERCATOR_RADIUS times pi.
        /// </summary>
        const double MERCATOR_OFFSET = 268435456;
        const double MERCATOR_RADIUS = 85445659.44705395; /* $MERCATOR_OFFSET / pi */

        public static YMKPoint ConvertLocation(this Location loc)
        {
            return YMKPoint.PointWithLatitude (loc.Latitude, loc.Longitude);
        }

        public static Maps.Core.Location ConvertLocation(this YMKPoint loc)
        {
            return new Location (loc.Latitude, loc.Longitude);
        }

        static double LongitudeToPixelSpaceX(double longitude)
        {
            return Math.Round(MERCATOR_OFFSET + MERCATOR_RADIUS * longitude * Math.PI / 180.0);
        }

        /// <summary>
        /// Northern latitudes give smaller y, so the north edge of a box has the smaller pixel y.
        /// </summary>
        static double LatitudeToPixelSpaceY(double latitude)
        {
            return Math.Round(MERCATOR_OFFSET - MERCATOR_RADIUS * Math.Log((1 + Math.Sin(latitude * Math.PI / 180.0)) / (1 - Math.Sin(latitude * Math.PI / 180.0))) / 2.0);
        }

        static double PixelSpaceXToLongitude(double pixelX)
        {
            return ((Math.Round(pixelX) - MERCATOR_OFFSET) / MERCATOR_RADIUS) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Inverse of LatitudeToPixelSpaceY; both directions round the pixel value to whole units.
        /// </summary>
        static double PixelSpaceYToLatitude(double pixelY)
        {
            return (Math.PI / 2.0 - 2.0 * Math.Atan(Math.Exp(((Math.Round(pixelY) - MERCATOR_OFFSET) / MERCATOR_RADIUS)))) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Example: zoom 18 gives a scale of 4, so a 320-point-wide view spans 1280 pixel units,
        /// 640 on each side of the center's x; the south-west corner takes the larger y (ly + vp),
        /// the north-east the smaller (ly).
        /// </summary>
        static YMKBoundingBox CreateCoordinateBox(CGSize mapSizeInPixels, CLLocationCoordinate2D centerCoordinate, int zoomLevel)
        {
            double xp = LongitudeToPixelSpaceX(centerCoordinate.Longitude);
            double yp = LatitudeToPixelSpaceY(centerCoordinate.Latitude);

            var zp = Math.Pow(2, 20 - zoomLevel);

            var hp = mapSizeInPixels.Width * zp;
            var vp = mapSizeInPixels.Height * zp;

            var lx = xp - hp / 2;
            var ly = yp - vp / 2;

            var longSouthWest = PixelSpaceXToLongitude(lx);
            var longNorthEast = PixelSpaceXToLongitude(lx + hp);

            var latSouthWest = PixelSpaceYToLatitude(ly + vp);
            var latNorthEast = PixelSpaceYToLatitude(ly);

            var ptSouthWest = YMKPoint.PointWithLatitude(latSouthWest, longSouthWest);
            var ptNorthEast = YMKPoint.PointWithLatitude(latNorthEast, longNorthEast);

            return YMKBoundingBox.BoundingBoxWithSouthWest (ptSouthWest, ptNorthEast);
        }

        public static void SetRegion(this YMKMapView self, Location topLeftLocation, Location bottomRightLocation, bool animated = true)
        {
            // Silently ignored when either corner is undefined.
            if (topLeftLocation.Undefined || bottomRightLocation.Undefined) {
                return;
            }

            var map = self.MapWindow.Map;

            // The top-left and bottom-right corners give north latitude and east longitude for one
            // point and south latitude and west longitude for the other.
            var ptNorthEast = YMKPoint.PointWithLatitude (topLeftLocation.Latitude, bottomRightLocation.Longitude);
            var ptSouthWest = YMKPoint.PointWithLatitude (bottomRightLocation.Latitude, topLeftLocation.Longitude);

            YMKBoundingBox box = YMKBoundingBox.BoundingBoxWithSouthWest (ptSouthWest, ptNorthEast);

            YMKCameraPosition position = map.CameraPositionWithBoundingBox (box);

            if (animated) {
                map.MoveWithCameraPosition (position, YMKAnimation.AnimationWithType (YMKAnimationType.Smooth, 1.0f), OnCamera);
            }
            else {
                map.MoveWithCameraPosition (position);
            }
        }

        static void OnCamera(bool _)
        {

        }

        public static void SetRegion(this YMKMapView self, Location center, int zoomLevel, bool animated = true)
        {
            // Zoom levels above 28 are capped at 28; lower values pass through unchanged.
            if (zoomLevel > 28) {
                zoomLevel = 28;
            }

            var map = self.MapWindow.Map;

            var loc = new CLLocationCoordinate2D (center.Latitude, center.Longitude);
            YMKBoundingBox box = CreateCoordinateBox (self.Bounds.Size, loc, zoomLevel);
            YMKCameraPosition position = map.CameraPositionWithBoundingBox (box);

            if (animated) {
                map.MoveWithCameraPosition (position, YMKAnimation.AnimationWithType (YMKAnimationType.Smooth, 1.0f), OnCamera);
            }
            else {
                map.MoveWithCameraPosition (position);
            }
        }

        public static int GetZoomLevel(this YMKMapView self)
        {
            var region = self.MapWindow.Map.VisibleRegion;
            var longitudeDelta = Math.Abs(region.BottomLeft.Longitude - region.TopRight.Longitude);
            // log2 of the visible longitude span in pixel units per screen point: a span four
            // times the view width gives 2, so the result is 20 - 2 = 18, matching the scale
            // CreateCoordinateBox uses.
            var zoomLevel = Math.Log(((longitudeDelta * MERCATOR_RADIUS * Math.PI) / (180.0 * self.Bounds.Size.Width)), 2);
            return (int)(20 - Math.Round(zoomLevel));
        }
    }
}
