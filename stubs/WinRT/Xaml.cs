// Stand-in for the Windows Runtime host, not the real platform: the application object and its
// UI thread, message dialogs (printed), dependency properties and the XAML type interfaces.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;

namespace Windows.ApplicationModel.Activation
{
    public sealed class LaunchActivatedEventArgs
    {
    }
}

namespace Windows.UI.Popups
{
    public sealed class MessageDialog
    {
        private readonly string _content;

        public MessageDialog(string content)
        {
            _content = content;
        }

        public Task ShowAsync()
        {
            // Prints the content and completes at once, with no command chosen. On Windows, the
            // task completes only when the user dismisses the dialog.
            Console.WriteLine("[MessageDialog] " + _content);
            return Task.CompletedTask;
        }
    }
}

namespace Windows.UI.Xaml
{
    public sealed class ApplicationInitializationCallbackParams
    {
    }

    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; }

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        /// <summary>
        /// The host's part: creates the application and launches it on a single UI thread, and
        /// keeps the "window" open until the user closes it (Enter, or the end of input).
        /// </summary>
        public static void Start(ApplicationInitializationCallback callback)
        {
            var uiThread = new UIThreadContext();
            SynchronizationContext.SetSynchronizationContext(uiThread);
            uiThread.Post(state =>
            {
                callback(new ApplicationInitializationCallbackParams());
                Current.OnLaunched(new LaunchActivatedEventArgs());
            }, null);
            new Thread(() =>
            {
                Console.In.ReadLine();
                uiThread.Close();
            }) { IsBackground = true }.Start();
            uiThread.Run();
        }

        private sealed class UIThreadContext : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    _queue.Add((d, state));
                }
                catch (InvalidOperationException)
                {
                    // The window is closed.
                }
            }

            internal void Close() => _queue.CompleteAdding();

            internal void Run()
            {
                foreach (var item in _queue.GetConsumingEnumerable())
                {
                    item.Callback(item.State);
                }
            }
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; }

        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(PropertyMetadata metadata)
        {
            Metadata = metadata;
        }

        internal PropertyMetadata Metadata { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) =>
            new DependencyProperty(typeMetadata ?? new PropertyMetadata(null, null));
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out object value) ? value : dp.Metadata.DefaultValue;

        /// <summary>
        /// Stores the value and, when it changed, calls the property's changed callback.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            _values[dp] = value;
            if (!Equals(oldValue, value) && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, value));
            }
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class UserControl : DependencyObject
    {
        public DependencyObject Content { get; set; }
    }
}

namespace Windows.UI.Xaml.Markup
{
    public interface IXamlMember
    {
        bool IsAttachable { get; }
        bool IsDependencyProperty { get; }
        bool IsReadOnly { get; }
        string Name { get; }
        IXamlType TargetType { get; }
        IXamlType Type { get; }
        object GetValue(object instance);
        void SetValue(object instance, object value);
    }

    public interface IXamlType
    {
        IXamlType BaseType { get; }
        IXamlMember ContentProperty { get; }
        string FullName { get; }
        bool IsArray { get; }
        bool IsCollection { get; }
        bool IsConstructible { get; }
        bool IsDictionary { get; }
        bool IsMarkupExtension { get; }
        bool IsBindable { get; }
        IXamlType ItemType { get; }
        IXamlType KeyType { get; }
        Type UnderlyingType { get; }
        object ActivateInstance();
        object CreateFromString(string value);
        IXamlMember GetMember(string name);
        void AddToVector(object instance, object value);
        void AddToMap(object instance, object key, object value);
        void RunInitializer();
    }

    public interface IXamlMetadataProvider
    {
        IXamlType GetXamlType(Type type);
        IXamlType GetXamlType(string fullName);
    }
}
