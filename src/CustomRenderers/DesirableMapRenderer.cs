/*
 * Renders a DesirableMap on Android with Google Maps and draws each CrazyPin with its own icon and
 * rotation. OnElementChanged keeps the Forms map, and OnMapReady then hooks marker info-window
 * taps and installs this class as the info-window adapter. For each pin, CreateMarker builds the
 * marker options and, for a CrazyPin, listens for property changes. When a pin's Angle changes,
 * PinPropertyChanged removes and re-adds the pin so its marker is built again. Info-window taps
 * are mapped back to a pin by exact position.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using AlsaNix.Mvvm.UserControls.BindableMap;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DesirableMap), typeof(AlsaNix.Droid.CustomRenderers.DesirableMapRenderer))]

namespace AlsaNix.Droid.CustomRenderers
{
    /// <summary>
    /// Both IInfoWindowAdapter methods return null, so Google Maps falls back to its default info
    /// window, which shows the title and snippet set in CreateMarker.
    /// </summary>
    public class DesirableMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        private ObservableCollection<Pin> _customPins;
        private DesirableMap _map;

        #region Constructors

        public DesirableMapRenderer(Context context) : base(context)
        {
        }
        #endregion

        #region Methods

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            // NativeMap is still null if the map was never ready; then nothing was subscribed.
            if (e.OldElement != null && NativeMap != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }
            if (e.NewElement != null)
            {
                // The cast holds because the ExportRenderer attribute ties this renderer to
                // DesirableMap elements.
                var formsMap = (DesirableMap)e.NewElement;
                _map = formsMap;
                _customPins = formsMap.BindablePins;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var markerOpts = new MarkerOptions();
            markerOpts.SetPosition(new Android.Gms.Maps.Model.LatLng(pin.Position.Latitude, pin.Position.Longitude));

            if (!string.IsNullOrEmpty(pin.Label))
                markerOpts.SetTitle(pin.Label);

            if (!string.IsNullOrEmpty(pin.Address))
                markerOpts.SetSnippet(pin.Address);

            // Centres the icon on the position instead of the default bottom-centre anchor, so a
            // rotated icon turns about the pin's point.
            markerOpts.Anchor(0.5f, 0.5f);

            if(pin is CrazyPin cp)
            {
                markerOpts.SetRotation((float)cp.Angle);
                markerOpts.SetIcon((BitmapDescriptor)cp.TheImage);
                // Each marker build subscribes once. PinPropertyChanged unsubscribes before it
                // re-adds the pin, so the rebuild that comes through here does not stack handlers.
                cp.PropertyChanged += PinPropertyChanged;
                cp.MapPin = markerOpts;
            }

            return markerOpts;
        }

        private void PinPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CrazyPin.Angle))
            {
                var pin = (CrazyPin)sender;
                pin.PropertyChanged -= PinPropertyChanged;
                // Removing and re-adding the pin inside one batch makes the map build the pin's
                // marker again through CreateMarker, which applies the new angle. Changes to any
                // other property are ignored.
                _map.BatchBegin();
                _map.Pins.Remove(pin);
                _map.Pins.Add(pin);
                _map.BatchCommit();
            }
        }

        private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                // Exact position equality is required; a tap on a marker whose pin moved or was
                // removed is ignored.
                return;
            }
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            return null;
        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        private Pin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            // This is a linear scan. When several pins share a position, the first one in
            // BindablePins is returned.
            foreach (var pin in _map.BindablePins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
        #endregion
    }
}
