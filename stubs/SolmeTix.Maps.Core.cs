// Stand-in for SolmeTix.Maps.Core, the SolmeTix framework's map frames (view models): its maker's
// own framework, which can't be had here. MapFrame and MapPinFrame are plain frames for the host's
// app, telling each change of the properties the binders listen to, and the clicks as events.
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolmeTix.Maps.Core
{
    public readonly record struct Location (double Latitude, double Longitude)
    {
        public static readonly Location Unknown = default (Location);

        readonly bool _defined = true;

        public bool Undefined => !_defined;
    }

    public readonly record struct LocationRect (Location TopLeft, Location BottomRight);

    public enum UserTrackingMode
    {
        None,
        Follow,
        ShowLocation
    }

    public interface IMapPinFrame
    {
        Location Location { get; }
    }

    public interface IMapFrame
    {
        Location Center { get; set; }
        int ZoomLevel { get; set; }
        IEnumerable DataSource { get; set; }
        LocationRect ViewPort { get; set; }
        double HeightToWidthAspect { get; set; }
        UserTrackingMode UserTrackingMode { get; set; }
        Location UserLocation { get; set; }

        string GetItemType (object item);
        void MapClick (Location location);
        void MapLongClick (Location location);
        void MapPinClick (object pinFrame);
    }

    public class MapFrame : IMapFrame, INotifyPropertyChanged
    {
        Location _center;
        int _zoomLevel;
        IEnumerable _dataSource;
        LocationRect _viewPort;
        UserTrackingMode _userTrackingMode;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<Location> Click;
        public event Action<Location> LongClick;
        public event Action<object> PinClick;

        public Location Center { get { return _center; } set { _center = value; OnPropertyChanged (); } }
        public int ZoomLevel { get { return _zoomLevel; } set { _zoomLevel = value; OnPropertyChanged (); } }
        public IEnumerable DataSource { get { return _dataSource; } set { _dataSource = value; OnPropertyChanged (); } }
        public LocationRect ViewPort { get { return _viewPort; } set { _viewPort = value; OnPropertyChanged (); } }
        public UserTrackingMode UserTrackingMode { get { return _userTrackingMode; } set { _userTrackingMode = value; OnPropertyChanged (); } }
        public double HeightToWidthAspect { get; set; }
        public Location UserLocation { get; set; }

        // The style of an item's view: the name of its type.
        public string GetItemType (object item) => item.GetType ().Name;

        public void MapClick (Location location) => Click?.Invoke (location);
        public void MapLongClick (Location location) => LongClick?.Invoke (location);
        public void MapPinClick (object pinFrame) => PinClick?.Invoke (pinFrame);

        void OnPropertyChanged ([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
    }

    public class MapPinFrame : IMapPinFrame, INotifyPropertyChanged
    {
        Location _location;

        public event PropertyChangedEventHandler PropertyChanged;

        public Location Location {
            get { return _location; }
            set {
                _location = value;
                PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (nameof (Location)));
            }
        }
    }
}
