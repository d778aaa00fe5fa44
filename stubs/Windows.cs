// Stand-in for the Windows Phone platform's dependency properties, dispatcher and progress bar:
// only the members the parts call, in their plainest working form.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; }
    }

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

    public class DependencyProperty
    {
        public PropertyMetadata Metadata { get; private set; }

        /// <summary>
        /// Register here ignores the name and both types and keeps only the metadata, so
        /// registering twice gives no error, unlike the platform, which throws.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Metadata = typeMetadata };
        }
    }

    /// <summary>
    /// Runs the queued actions one by one, in order, on its own (interface) thread.
    /// </summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public Dispatcher()
        {
            new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        public void BeginInvoke(Action action) { queue.Add(action); }
    }

    public class DependencyObject
    {
        static readonly Dispatcher interfaceDispatcher = new Dispatcher();
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return interfaceDispatcher; } }

        public object GetValue(DependencyProperty dp)
        {
            lock (values) return values.TryGetValue(dp, out var value) ? value : dp.Metadata.DefaultValue;
        }

        /// <summary>
        /// SetValue here works from any thread under a lock, whereas the platform throws on access
        /// from a thread other than the object's own.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            lock (values)
            {
                if (Equals(GetValue(dp), value)) return;
                values[dp] = value;
            }
            dp.Metadata.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(value));
        }
    }
}

namespace System.Windows.Controls
{
    public class ProgressBar : DependencyObject
    {
        public bool IsIndeterminate { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PerformanceProgressBar : System.Windows.Controls.ProgressBar { }
}
