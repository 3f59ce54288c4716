// Stand-in for iOS: Foundation, CoreGraphics, CoreLocation and UIKit as Xamarin.iOS binds them.
// There is no iOS here, so these plain types only carry the values the module reads (nfloat is double).
using System;
using CoreGraphics;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        // On iOS this releases the native object; here there is none.
        public void Dispose ()
        {
        }
    }
}

namespace CoreGraphics
{
    public readonly record struct CGSize (double Width, double Height);

    public readonly record struct CGRect (double X, double Y, double Width, double Height)
    {
        public CGSize Size => new CGSize (Width, Height);
    }
}

namespace CoreLocation
{
    public readonly record struct CLLocationCoordinate2D (double Latitude, double Longitude);
}

namespace UIKit
{
    public class UIView (CGRect frame) : Foundation.NSObject
    {
        public CGRect Frame { get; } = frame;
        /// <summary>
        /// Origin always zero here; UIKit lets bounds move.
        /// </summary>
        public CGRect Bounds => new CGRect (0, 0, Frame.Width, Frame.Height);
    }
}
