// Stand-in for SolmeTix.Core's location service, which on iOS reads the device's position: the
// framework is its maker's own and there is no device here, so the host sets the location.
using System;
using SolmeTix.Maps.Core;

namespace SolmeTix.Core
{
    public interface ILocationService
    {
        event Action LocationChanged;
        Location Location { get; }
    }

    // The device as the host plays it: each location set is reported through LocationChanged.
    public class DeviceLocationService : ILocationService
    {
        Location _location;

        public event Action LocationChanged;

        public Location Location {
            get { return _location; }
            set {
                _location = value;
                LocationChanged?.Invoke ();
            }
        }
    }
}
