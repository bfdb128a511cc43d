// Stand-in for Silverlight's System.Windows: dependency properties, UI elements and the
// Application that the plug-in starts. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public class PropertyMetadata
    {
    }

    public class DependencyProperty
    {
        private Type propertyType;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { propertyType = propertyType };
        }

        internal object DefaultValue
        {
            get { return propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null; }
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// The dispatcher of the thread that created the object.
        /// </summary>
        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;

        public void SetValue(DependencyProperty dp, object value)
        {
            values[dp] = value;
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }
    }

    public class UIElement : DependencyObject
    {
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application
    {
        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;

        /// <summary>
        /// Called by the plug-in, on the UI thread, with the object tag's initParams.
        /// </summary>
        public void RaiseStartup(IDictionary<string, string> initParams)
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs { InitParams = initParams });
        }

        /// <summary>
        /// Called by the plug-in, on the UI thread, when the page is left.
        /// </summary>
        public void RaiseExit()
        {
            if (Exit != null)
                Exit(this, EventArgs.Empty);
        }
    }
}
