// Stand-in for Telerik UI for WPF: the controls that ValleRio's views use, built on the plain WPF
// controls (grid, drop-down button, context menu, busy indicator), with Telerik's XAML namespace.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        public bool ShowGroupPanel { get; set; }

        public event EventHandler DataLoaded;

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RadDropDownButton : Button
    {
        /// <summary>
        /// DropDownContent is never shown and IsOpen opens nothing in this stub, unlike Telerik,
        /// which shows the content in a drop-down.
        /// </summary>
        public object DropDownContent { get; set; }
        public bool IsOpen { get; set; }
    }

    public class RadMenuItem : MenuItem { }

    public class RadMenuSeparatorItem : Separator { }

    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ContextMenu = (ContextMenu)e.NewValue));

        public static RadContextMenu GetContextMenu(DependencyObject element) { return (RadContextMenu)element.GetValue(ContextMenuProperty); }
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) { element.SetValue(ContextMenuProperty, value); }

        public event Telerik.Windows.RadRoutedEventHandler ItemClick;

        public RadContextMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => ItemClick?.Invoke(this, new Telerik.Windows.RadRoutedEventArgs(e.RoutedEvent, e.OriginalSource))));
        }
    }

    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// IsBusy and BusyContent show nothing in this stub, unlike Telerik, which overlays the
        /// busy content while IsBusy is true.
        /// </summary>
        public object BusyContent { get; set; }
    }
}
