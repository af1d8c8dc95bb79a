// Stand-in for Xam.Plugin.TabView (not served by NuGet here): a strip of tab headers; tapping a
// header selects its tab and raises PositionChanged.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xam.Plugin.TabView
{
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

    public class PositionChangedEventArgs : EventArgs
    {
        public int NewPosition { get; set; }
        public int OldPosition { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class TabItem : BindableObject
    {
        public string HeaderText { get; set; }
        public View Content { get; set; }
    }

    public class TabViewControl : ContentView
    {
        public static readonly BindableProperty SelectedTabIndexProperty = BindableProperty.Create(nameof(SelectedTabIndex), typeof(int), typeof(TabViewControl), 0,
            propertyChanged: (b, o, n) => ((TabViewControl)b).OnSelected((int)o, (int)n));

        readonly StackLayout headers = new StackLayout { Orientation = StackOrientation.Horizontal };

        public TabViewControl()
        {
            Content = headers;
            ItemSource.CollectionChanged += (s, e) => BuildHeaders();
        }

        public ObservableCollection<TabItem> ItemSource { get; } = new ObservableCollection<TabItem>();
        public int SelectedTabIndex { get => (int)GetValue(SelectedTabIndexProperty); set => SetValue(SelectedTabIndexProperty, value); }
        public double HeaderTabTextFontSize { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderTabTextColor { get; set; }
        public Color HeaderSelectionUnderlineColor { get; set; }
        public double HeaderSelectionUnderlineThickness { get; set; }
        public double HeaderSelectionUnderlineWidth { get; set; }

        public event PositionChangedEventHandler PositionChanged;

        /// <summary>
        /// Only the header labels are built here; the tabs' Content views are never shown and the
        /// Header colour, font and underline properties are never applied, whereas the plugin's
        /// control shows the selected tab's content beneath styled headers.
        /// </summary>
        void BuildHeaders()
        {
            headers.Children.Clear();
            for (int i = 0; i < ItemSource.Count; i++)
            {
                int index = i;
                var label = new Label { Text = ItemSource[i].HeaderText };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => SelectedTabIndex = index;
                label.GestureRecognizers.Add(tap);
                headers.Children.Add(label);
            }
        }

        void OnSelected(int oldIndex, int newIndex)
        {
            PositionChanged?.Invoke(this, new PositionChangedEventArgs { OldPosition = oldIndex, NewPosition = newIndex });
        }
    }
}
