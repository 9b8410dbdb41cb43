// Stand-in for Syncfusion's SfChart for Xamarin.Forms: the chart view with its title, its axes and
// its series; a series takes its points from a bindable ItemsSource.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
	public class SfChart : View
	{
		public ChartTitle Title { get; set; } = new ChartTitle();
		public ChartAxis PrimaryAxis { get; set; }
		public ChartAxis SecondaryAxis { get; set; }
		public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

		/// <summary>What the chart shows: its Y-axis range (auto where unset) and each series.</summary>
		public override string ToString()
		{
			var axis = SecondaryAxis as NumericalAxis;
			return "(chart) y-axis " + (axis?.Minimum?.ToString(CultureInfo.InvariantCulture) ?? "auto") + ".."
				+ (axis?.Maximum?.ToString(CultureInfo.InvariantCulture) ?? "auto") + "; " + string.Join("; ", Series);
		}
	}

	public class ChartTitle
	{
		public string Text { get; set; }
		public Font Font { get; set; } = Font.Default;
	}

	public enum AxisElementPosition
	{
		Inside,
		Outside
	}

	public abstract class ChartAxis
	{
		public bool IsVisible { get; set; } = true;
		public AxisElementPosition TickPosition { get; set; } = AxisElementPosition.Outside;
		public ChartAxisLabelStyle LabelStyle { get; set; } = new ChartAxisLabelStyle();
	}

	public class ChartAxisLabelStyle
	{
		public Font Font { get; set; } = Font.Default;
		public AxisElementPosition LabelsPosition { get; set; } = AxisElementPosition.Outside;
		public Thickness Margin { get; set; }
	}

	public class CategoryAxis : ChartAxis
	{
	}

	/// <summary>A null Minimum or Maximum means the range follows the data.</summary>
	public class NumericalAxis : ChartAxis
	{
		public double? Minimum { get; set; }
		public double? Maximum { get; set; }
	}

	public abstract class ChartSeries : BindableObject
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null);

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>Its number of points and the last point's YValue.</summary>
		public override string ToString()
		{
			var points = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
			var last = points.LastOrDefault();
			return points.Count + " points" + (last == null ? "" : ", last " + string.Format(CultureInfo.InvariantCulture, "{0:0.##}", last.GetType().GetProperty("YValue")?.GetValue(last)));
		}
	}

	public class FastLineSeries : ChartSeries
	{
		public Color Color { get; set; } = Color.Default;
		public double StrokeWidth { get; set; } = 2;
	}
}
