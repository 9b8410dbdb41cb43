/*
 * Chart data point whose X and Y values raise property-change notifications only when they
 * actually change. It also records a Time stamp taken when the point is constructed.
 */
using Xamarin.Forms;
using System;

namespace TelbeTra
{
	public class DateTimeChartPoint : BindableObject
	{
		private IComparable _XValue;

		private double _YValue;
		public DateTime Time { get; set; }
		public IComparable XValue
		{
			get
			{
				return _XValue;
			}

			set
			{
				if (this._XValue == value)
				{
					return;
				}

				this._XValue = value;
				OnPropertyChanged("XValue");
			}
		}


		public double YValue
		{
			get
			{
				return _YValue;
			}

			set
			{
				if (this._YValue == value)
				{
					return;
				}

				this._YValue = value;
				OnPropertyChanged("YValue");
			}
		}

		public DateTimeChartPoint(IComparable x, double y)
		{
			this.XValue = x;
			this.YValue = y;
			// Time is the local clock at construction, independent of whatever XValue holds.
			Time = DateTime.Now;
		}
	}
}
