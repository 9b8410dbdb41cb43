/*
 * Map subclass that forwards polyline requests as events: AddPolylines raises OnPolylineChanged
 * with the positions and ClearPolyline raises OnClearPolyline.
 */
using Xamarin.Forms.Maps;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace TelbeTra{
	public class MapExtend : Xamarin.Forms.Maps.Map  {

		/// <summary>
		/// Both events start with an empty handler, so raising them never meets a null delegate and
		/// the null checks always pass.
		/// </summary>
		public event System.EventHandler<PolylineEventArgs> OnPolylineChanged = delegate {};

        public event System.EventHandler OnClearPolyline = delegate { };

        public void AddPolylines(IList<GeoLocation> positions) {
            if (OnPolylineChanged != null) {
                OnPolylineChanged(this, new PolylineEventArgs() { Positions = positions });
            }
        }

        public void ClearPolyline() {
            if (OnClearPolyline != null)
            {
                OnClearPolyline(this, new System.EventArgs() { });
            }
        }

        public bool IsLoggerOn { get; set; }
        
	}
}
