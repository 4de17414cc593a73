using System;
using System.Linq;
using System.Threading.Tasks;
using Bing.Maps;
using CrmField.Win8App;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;

namespace MapsViewerHost
{
    /// <summary>
    /// dotnet run --project examples/MapsViewerHost -- ADDRESS [ADDRESS...]
    /// Does the XAML host's part for the map control: asks the app's type info for MapsViewer,
    /// creates it, sets Address through the type's member, and prints what the map shows.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            IXamlType viewerType = ((IXamlMetadataProvider)new App()).GetXamlType("CrmField.Win8App.UserControls.MapsViewer");
            object viewer = viewerType.ActivateInstance();
            Map map = (Map)((UserControl)viewer).Content;
            foreach (string address in args)
            {
                var changed = new TaskCompletionSource<bool>();
                System.Collections.Specialized.NotifyCollectionChangedEventHandler handler = (s, e) => { if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) changed.TrySetResult(true); };
                map.Children.CollectionChanged += handler;
                viewerType.GetMember("Address").SetValue(viewer, address);
                await Task.WhenAny(changed.Task, Task.Delay(5000));
                map.Children.CollectionChanged -= handler;
                Console.WriteLine("Address '" + address + "': centre " + map.Center.Latitude + ", " + map.Center.Longitude + ", zoom " + map.ZoomLevel
                    + ", pushpins: " + string.Join("; ", map.Children.Select(pin => MapLayer.GetPosition(pin)).Select(at => at.Latitude + ", " + at.Longitude)));
            }
        }
    }
}
