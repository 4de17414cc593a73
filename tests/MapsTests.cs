/*
 * Exercises the map viewer control and the app's XAML type information. The viewer is created
 * through the App acting as an IXamlMetadataProvider, and its Address is set through the member
 * lookup. SetAddress watches the inner Bing Maps Map's children for an added pushpin to tell
 * whether a location was placed in time. Other checks cover what the type lookup returns for
 * known, unknown and unregistered types.
 */
using System;
using System.Threading.Tasks;
using Bing.Maps;
using CrmField.Win8App;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Markup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the server collection so these tests do not run alongside the others that use the
    /// server.
    /// </summary>
    [Collection("server")]
    public sealed class MapsTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own App and its own
        /// Resources, which one test changes.
        /// </summary>
        private readonly App _app = new App();

        public MapsTests(ServerFixture fixture)
        {
        }

        /// <summary>
        /// Sets Address through the type info; true when the map placed a pushpin within the wait.
        /// </summary>
        private static async Task<bool> SetAddress(IXamlType viewerType, object viewer, string address, int waitMs = 10000)
        {
            Map map = (Map)((UserControl)viewer).Content;
            var changed = new TaskCompletionSource<bool>();
            // Only an Add completes the task. TrySetResult lets later additions pass without
            // throwing.
            System.Collections.Specialized.NotifyCollectionChangedEventHandler handler = (s, e) => { if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) changed.TrySetResult(true); };
            map.Children.CollectionChanged += handler;
            viewerType.GetMember("Address").SetValue(viewer, address);
            // True only when a child was added before waitMs elapsed. The timer task is simply
            // abandoned otherwise.
            bool placed = await Task.WhenAny(changed.Task, Task.Delay(waitMs)) == changed.Task;
            // The handler is detached so an addition caused by a later call cannot complete this
            // call's task.
            map.Children.CollectionChanged -= handler;
            return placed;
        }

        [Fact]
        public async Task AddressCentresTheMapWithOnePushpin()
        {
            IXamlType viewerType = ((IXamlMetadataProvider)_app).GetXamlType("CrmField.Win8App.UserControls.MapsViewer");
            object viewer = viewerType.ActivateInstance();
            Map map = (Map)((UserControl)viewer).Content;

            Assert.True(await SetAddress(viewerType, viewer, "1 Microsoft Way, Redmond, WA"));
            // The first address must centre the map on its coordinates at zoom level 13 and put
            // the single pushpin there.
            Assert.Equal((47.6397, -122.1289, 13.0), (map.Center.Latitude, map.Center.Longitude, map.ZoomLevel));
            Assert.Equal(-122.1289, MapLayer.GetPosition(Assert.Single(map.Children)).Longitude);

            // A second address replaces the pushpin rather than adding one, and moves the centre
            // with it.
            Assert.True(await SetAddress(viewerType, viewer, "400 Broad St, Seattle, WA"));
            Assert.Equal(47.6205, MapLayer.GetPosition(Assert.Single(map.Children)).Latitude);
            Assert.Equal(47.6205, map.Center.Latitude);
            Assert.Equal("400 Broad St, Seattle, WA", viewerType.GetMember("Address").GetValue(viewer));
        }

        [Fact]
        public async Task NoResultEmptyAddressOrNoKeyLeavesTheView()
        {
            IXamlType viewerType = ((IXamlMetadataProvider)_app).GetXamlType(typeof(CrmField.Win8App.UserControls.MapsViewer));
            object viewer = viewerType.ActivateInstance();
            Map map = (Map)((UserControl)viewer).Content;
            Assert.True(await SetAddress(viewerType, viewer, "1 Microsoft Way, Redmond, WA"));

            // Short waits suffice because each of these cases is expected to place nothing.
            Assert.False(await SetAddress(viewerType, viewer, "Nowhere Lane", 1500));
            Assert.False(await SetAddress(viewerType, viewer, "", 500));
            // Removing the map key from the app resources must stop the lookup as well.
            _app.Resources["BingMapsApiKey"] = null;
            Assert.False(await SetAddress(viewerType, viewer, "400 Broad St, Seattle, WA", 1500));

            // After all three misses the view still shows the first address with its one pushpin.
            Assert.Equal(47.6397, map.Center.Latitude);
            Assert.Single(map.Children);
        }

        [Fact]
        public void TypeInfoLooksTypesAndMembersUp()
        {
            var provider = (IXamlMetadataProvider)_app;
            IXamlType viewerType = provider.GetXamlType("CrmField.Win8App.UserControls.MapsViewer");

            // Lookups by name and by Type must return the same cached type object, and member
            // lookups likewise return one instance.
            Assert.Same(viewerType, provider.GetXamlType(typeof(CrmField.Win8App.UserControls.MapsViewer)));
            Assert.Equal("Windows.UI.Xaml.Controls.UserControl", viewerType.BaseType.FullName);
            Assert.True(viewerType.IsConstructible);
            IXamlMember address = viewerType.GetMember("Address");
            Assert.Same(address, viewerType.GetMember("Address"));
            Assert.Equal(typeof(string), address.Type.UnderlyingType);
            Assert.Same(viewerType, address.TargetType);
            Assert.True(address.IsDependencyProperty);
            // A member the viewer does not declare gives null rather than throwing.
            Assert.Null(viewerType.GetMember("Zoom"));

            IXamlType mapType = provider.GetXamlType(typeof(Map));
            Assert.IsType<Map>(mapType.ActivateInstance());
            Assert.Equal("Windows.UI.Xaml.DependencyObject", mapType.BaseType.FullName);
            Assert.Null(provider.GetXamlType("CrmField.Win8App.UserControls.Unknown"));
            // Unknown names and types the provider does not describe, such as App itself, give
            // null.
            Assert.Null(provider.GetXamlType(typeof(App)));
        }
    }
}
