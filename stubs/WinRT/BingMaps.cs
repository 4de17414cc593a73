// Stand-in for the Bing.Maps map control, not the real control: it draws nothing and records
// what it would show (centre, zoom, children and their positions).
using System.Collections.ObjectModel;
using Windows.UI.Xaml;

namespace Bing.Maps
{
    public sealed class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// This Pushpin has no members, unlike the real control, which has Text among others.
    /// </summary>
    public sealed class Pushpin : DependencyObject
    {
    }

    public static class MapLayer
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Location), typeof(MapLayer), null);

        public static void SetPosition(DependencyObject element, Location location) => element.SetValue(PositionProperty, location);

        public static Location GetPosition(DependencyObject element) => (Location)element.GetValue(PositionProperty);
    }

    public sealed class Map : DependencyObject
    {
        public ObservableCollection<DependencyObject> Children { get; } = new ObservableCollection<DependencyObject>();

        public Location Center { get; private set; } = new Location();

        public double ZoomLevel { get; private set; } = 1;

        public void SetView(Location center, double zoomLevel)
        {
            Center = center;
            ZoomLevel = zoomLevel;
        }
    }
}
