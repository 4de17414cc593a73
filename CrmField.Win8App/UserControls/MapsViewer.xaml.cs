/*
 * Geocodes a text address and shows it on a Bing map with a single pushpin. Setting the Address
 * dependency property runs the change callback, which passes the new text to UpdateMap on that
 * control. UpdateMap does nothing for empty text or when there is no internet. Otherwise it sends
 * a geocode request with the application's API key, centres the map on the first location returned
 * and replaces the previous pushpin. Any exception during the lookup is caught and ignored.
 */
using System;
using Bing.Maps;
using CrmField.Win8App.Maps;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace CrmField.Win8App.UserControls
{
    public sealed partial class MapsViewer : UserControl
    {
        // Using a DependencyProperty as the backing store for Address.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(MapsViewer), new PropertyMetadata(default(string), ChangeAddress));

        /// <summary>
        /// This is the marker currently on the map, kept so the next lookup can remove it first. It
        /// stays null until a lookup succeeds.
        /// </summary>
        private Pushpin _pushpin;

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public MapsViewer()
        {
            InitializeComponent();
        }

        private static void ChangeAddress(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var mapViewer = source as MapsViewer;

            // A cleared Address gives a null NewValue, which passes null through, so UpdateMap
            // does nothing.
            mapViewer?.UpdateMap(e.NewValue?.ToString());
        }

        /// <summary>
        /// This is async void, so the property setter returns before the lookup finishes.
        /// </summary>
        private async void UpdateMap(string address)
        {
            if (!string.IsNullOrEmpty(address) && App.IsInternetAvailable())
            {
                try
                {
                    var request = new CrmField.Win8App.Maps.GeocodeRequest();

                    request.Credentials = new CrmField.Win8App.Maps.Credentials();
                    // The key comes from the application resources; a missing entry makes it null.
                    request.Credentials.ApplicationId = Application.Current.Resources["BingMapsApiKey"] as string;
                    request.Query = address;

                    var confidencefilter = new ConfidenceFilter();
                    confidencefilter.MinimumConfidence = CrmField.Win8App.Maps.Confidence.Medium;

                    // Make the request and get the response

                    var geocodeService =
                        new GeocodeServiceClient(
                            GeocodeServiceClient.EndpointConfiguration.BasicHttpBinding_IGeocodeService);
                    var geocodeResponse = await geocodeService.GeocodeAsync(request);

                    if (geocodeResponse.Results.Count > 0)
                    {
                        var location = new Bing.Maps.Location();
                        // Only the first location of the first result is used.
                        location.Latitude = geocodeResponse.Results[0].Locations[0].Latitude;
                        location.Longitude = geocodeResponse.Results[0].Locations[0].Longitude;

                        map.SetView(location, 13);

                        // Removing the old pin first keeps at most one marker on the map.
                        if (_pushpin != null)
                        {
                            map.Children.Remove(_pushpin);
                        }

                        _pushpin = new Pushpin();
                        MapLayer.SetPosition(_pushpin, location);
                        map.Children.Add(_pushpin);
                    }

                    await geocodeService.CloseAsync();
                }
                catch (Exception)
                {
                    //ignored
                }
            }
        }
    }
}
