// Stand-in for Xamarin.Forms.Maps and its Android MapRenderer: a marker for each pin, following
// the map's pin additions and removals.
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps
{
    public readonly record struct Position(double Latitude, double Longitude);

    public class Pin : Element
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Android.App.Activity activity, Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        private readonly Dictionary<Pin, Marker> _markers = new Dictionary<Pin, Marker>();

        public MapRenderer(Context context) : base(context) { }

        protected GoogleMap NativeMap { get; private set; }

        protected override MapView CreateNativeControl() => new MapView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
            }
            if (e.NewElement != null)
            {
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                // The map is ready at once here, so OnMapReady runs during the element change;
                // Xamarin.Forms.Maps calls it later, once the Google map has loaded.
                OnMapReady(Control.Map = new GoogleMap());
            }
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            foreach (var pin in Element.Pins)
            {
                AddMarker(pin);
            }
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);

        private void AddMarker(Pin pin) => _markers[pin] = NativeMap.AddMarker(CreateMarker(pin));

        private void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (Pin pin in e.OldItems ?? Array.Empty<Pin>())
            {
                if (_markers.Remove(pin, out var marker))
                {
                    marker.Remove();
                }
            }
            foreach (Pin pin in e.NewItems ?? Array.Empty<Pin>())
            {
                AddMarker(pin);
            }
        }
    }
}
