/*
 * Shows a map page centred on the location given by an IMapInfo, with a single pin labelled with
 * its name, and reports each appearance to GAService.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using DrateRix.Models;
using DrateRix.Helpers;

namespace DrateRix.Views
{
    public class MapView : ContentPage
    {
        public MapView(IMapInfo mapInfo, string title)
        {
            this.Title = title;
            var map = new Map();

            var position = new Position(mapInfo.Latitude, mapInfo.Longitude);
            // Distance takes metres, so the first view shows a region about 100 metres around the
            // pin.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, new Distance(100)));
            map.Pins.Add(new Pin
            {
                Type = PinType.Place,
                Position = position,
                Label = mapInfo.Name
            });

            Content = map;
        }

        /// <summary>
        /// Called when page Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pages are tracked by runtime class name, so this reports "MapView".
            GAService.TrackPage(this.GetType().Name);
        }
    }
}
