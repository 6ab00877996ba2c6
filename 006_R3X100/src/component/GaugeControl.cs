/*
 * Draws an arc-shaped dial gauge entirely in OnRender, using no child elements or template: a
 * rounded panel, a background track, tick marks with min/max/zero labels, a value arc with a
 * translucent glow under it, a needle, the rounded number and a caption. Every registered property
 * is flagged AffectsRender, so changing any of them makes WPF call OnRender again, which rebuilds
 * all brushes, pens and geometry from scratch. Value is clamped to [Minimum, Maximum] and
 * normalized to 0..1, and every drawing helper turns such a fraction into an angle on the same
 * 240-degree sweep.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace R3X_1_0_0.component
{
	public class GaugeControl : FrameworkElement
	{
		// --------------------------------------------------
		// Dependency Properties
		// --------------------------------------------------

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register(
				"Minimum",
				typeof( double ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					0.0,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register(
				"Maximum",
				typeof( double ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					100.0,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof( double ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					0.0,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.Register(
				"Caption",
				typeof( string ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty UnitProperty =
			DependencyProperty.Register(
				"Unit",
				typeof( string ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					"%",
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// The default brush is a single instance used by every GaugeControl that leaves
		/// AccentBrush unset; CreateOpacityBrush reads its Color to build the glow, so a non-solid
		/// brush set here changes the glow to a fixed fallback colour.
		/// </summary>
		public static readonly DependencyProperty AccentBrushProperty =
			DependencyProperty.Register(
				"AccentBrush",
				typeof( Brush ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					new SolidColorBrush(
						Color.FromRgb( 0, 160, 255 ) ),
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// When true the value arc is drawn from the position of 0 to the value instead of from the
		/// Minimum end, so a negative value draws backwards from zero.
		/// </summary>
		public static readonly DependencyProperty ZeroCenteredProperty =
			DependencyProperty.Register(
				"ZeroCentered",
				typeof( bool ),
				typeof( GaugeControl ),
				new FrameworkPropertyMetadata(
					false,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		// --------------------------------------------------

		public double Minimum
		{
			get
			{
				return (double)GetValue( MinimumProperty );
			}
			set
			{
				SetValue( MinimumProperty, value );
			}
		}

		public double Maximum
		{
			get
			{
				return (double)GetValue( MaximumProperty );
			}
			set
			{
				SetValue( MaximumProperty, value );
			}
		}

		public double Value
		{
			get
			{
				return (double)GetValue( ValueProperty );
			}
			set
			{
				SetValue( ValueProperty, value );
			}
		}
		
		public string Caption
		{
			get
			{
				return (string)GetValue( CaptionProperty );
			}
			set
			{
				SetValue( CaptionProperty, value );
			}
		}

		public string Unit
		{
			get
			{
				return (string)GetValue( UnitProperty );
			}
			set
			{
				SetValue( UnitProperty, value );
			}
		}

		public Brush AccentBrush
		{
			get
			{
				return (Brush)GetValue( AccentBrushProperty );
			}
			set
			{
				SetValue( AccentBrushProperty, value );
			}
		}

		public bool ZeroCentered
		{
			get
			{
				return (bool)GetValue( ZeroCenteredProperty );
			}
			set
			{
				SetValue( ZeroCenteredProperty, value );
			}
		}

		// --------------------------------------------------

		const double GaugeStartAngle = 150.0;
		/// <summary>
		/// Angles are in degrees as seen on screen, where y grows downward, so increasing angles
		/// turn clockwise: 150° is lower left and 150 + 240 = 390 = 30° is lower right, leaving a
		/// 120-degree gap centred straight below the centre.
		/// </summary>
		const double GaugeSweepAngle = 240.0;

		// --------------------------------------------------

		protected override void OnRender(
			DrawingContext dc)
		{
			base.OnRender( dc );

			double w = ActualWidth;
			double h = ActualHeight;

			// At 20 px or less in either dimension nothing is drawn at all, not even the panel.
			if ( w <= 20 || h <= 20 )
			{
				return;
			}

			// All geometry derives from the shorter side; for 200×160, size is 160, center (100,
			// 92.8), radius 60.8 and thickness max(8, 12) = 12. The centre sits at 58% of the
			// height because the arc's opening is at the bottom while its top reaches higher.
			double size = Math.Min( w, h );

			Point center = new Point(
				w * 0.5,
				h * 0.58 );

			double radius = size * 0.38;

			double thickness = Math.Max(
				8.0,
				size * 0.075 );

			// The clamped value feeds both the arc and the displayed number, so the text never
			// shows a value outside the scale.
			double clamped_value =
				Clamp( Value, Minimum, Maximum );

			// Example: Minimum -50, Maximum 50, Value 25 gives value_norm 0.75 and zero_norm 0.5;
			// a zero-width range makes both 0.
			double value_norm =
				Normalize(
					clamped_value,
					Minimum,
					Maximum );

			// If 0 lies outside the range, Normalize clamps it to 0 or 1, so with Minimum 10 a
			// zero-centered arc just starts at the Minimum end.
			double zero_norm =
				Normalize( 0.0, Minimum, Maximum );

			SolidColorBrush base_gauge_brush =
				new SolidColorBrush(
					Color.FromArgb( 120, 12, 30, 55 ) );

			Brush background_brush =
				new SolidColorBrush(
					Color.FromArgb( 150, 5, 18, 35 ) );

			Brush value_text_brush =
				new SolidColorBrush(
					Color.FromRgb( 235, 245, 255 ) );

			Brush muted_text_brush =
				new SolidColorBrush(
					Color.FromRgb( 150, 170, 190 ) );

			Brush tick_brush =
				new SolidColorBrush(
					Color.FromArgb( 140, 120, 160, 200 ) );

			Pen frame_pen =
				new Pen(
					new SolidColorBrush(
						Color.FromArgb( 150, 0, 150, 255 ) ),
					1.0 );

			Pen base_pen =
				new Pen(
					base_gauge_brush,
					thickness );

			// The glow is 8 px wider than the value arc (4 px on each side) and drawn first, so
			// only a 35%-alpha rim shows around the solid arc.
			Pen glow_pen =
				new Pen(
					CreateOpacityBrush(
						AccentBrush,
						0.35 ),
					thickness + 8.0 );

			Pen value_pen =
				new Pen(
					AccentBrush,
					thickness );

			Pen needle_pen =
				new Pen(
					AccentBrush,
					3.0 );

			// Round caps make the arc ends and needle ends rounded; each cap extends past the
			// endpoint by half the pen width.
			base_pen.StartLineCap =
				PenLineCap.Round;

			base_pen.EndLineCap =
				PenLineCap.Round;

			glow_pen.StartLineCap =
				PenLineCap.Round;

			glow_pen.EndLineCap =
				PenLineCap.Round;

			value_pen.StartLineCap =
				PenLineCap.Round;

			value_pen.EndLineCap =
				PenLineCap.Round;

			needle_pen.StartLineCap =
				PenLineCap.Round;

			needle_pen.EndLineCap =
				PenLineCap.Round;

			// Inset by 1 px so the 1 px frame stroke, which is centred on the rectangle edge,
			// stays inside the element's bounds.
			Rect frame_rect =
				new Rect(
					1,
					1,
					w - 2,
					h - 2 );

			// Later drawing paints over earlier: panel, full track, ticks, glow, value arc,
			// needle, then text. Because ticks come before the value arc, the arc hides the parts
			// of ticks it overlaps.
			dc.DrawRoundedRectangle(
				background_brush,
				frame_pen,
				frame_rect,
				14,
				14 );

			DrawArc(
				dc,
				center,
				radius,
				0.0,
				1.0,
				base_pen );

			DrawTicks(
				dc,
				center,
				radius,
				tick_brush,
				value_text_brush,
				muted_text_brush );
			
			// DrawArc picks the counterclockwise direction when value_norm is below zero_norm, so
			// negative values grow leftward from the zero mark. The zero marker is drawn after the
			// arc so it stays visible on top of it.
			if ( ZeroCentered )
			{
				DrawArc(
					dc,
					center,
					radius,
					zero_norm,
					value_norm,
					glow_pen );

				DrawArc(
					dc,
					center,
					radius,
					zero_norm,
					value_norm,
					value_pen );

				DrawZeroMarker(
					dc,
					center,
					radius,
					zero_norm,
					value_text_brush );
			}
			else
			{
				DrawArc(
					dc,
					center,
					radius,
					0.0,
					value_norm,
					glow_pen );

				DrawArc(
					dc,
					center,
					radius,
					0.0,
					value_norm,
					value_pen );
			}
			
			DrawNeedle(
				dc,
				center,
				radius,
				value_norm,
				needle_pen );

			DrawCenterText(
				dc,
				center,
				clamped_value,
				value_text_brush );

			DrawCaption(
				dc,
				Caption,
				w,
				h,
				muted_text_brush );
			
		}

		// --------------------------------------------------

		void DrawTicks(
			DrawingContext dc,
			Point center,
			double radius,
			Brush tick_brush,
			Brush text_brush,
			Brush muted_text_brush )
		{
			// 20 divisions give 21 ticks 12° apart; i % 5 == 0 selects i = 0, 5, 10, 15 and 20 as
			// major ticks, every 60°, which reach 13 px inward instead of 8 and use a 1.5 px pen
			// instead of 0.8.
			int division = 20;

			for ( int i = 0; i <= division; i++ )
			{
				double norm =
					(double)i / division;

				double angle =
					GaugeStartAngle +
					GaugeSweepAngle * norm;

				// Tick lengths and offsets are fixed pixels and do not scale with the control
				// size.
				double outer_radius =
					radius + 5.0;

				double inner_radius =
					radius - ( i % 5 == 0 ? 13.0 : 8.0 );

				Point p0 =
					PointOnCircle(
						center,
						outer_radius,
						angle );

				Point p1 =
					PointOnCircle(
						center,
						inner_radius,
						angle );

				Pen tick_pen =
					new Pen(
						tick_brush,
						i % 5 == 0 ? 1.5 : 0.8 );

				dc.DrawLine(
					tick_pen,
					p0,
					p1 );
			}

			// Labels use the "0" format, so they show whole numbers (99.6 prints as 100), and sit
			// 32 px inside the track at the start and end angles.
			DrawSmallText(
				dc,
				Minimum.ToString(
					"0",
					CultureInfo.InvariantCulture ),
				PointOnCircle(
					center,
					radius - 32,
					GaugeStartAngle ),
				muted_text_brush,
				11,
				true );

			DrawSmallText(
				dc,
				Maximum.ToString(
					"0",
					CultureInfo.InvariantCulture ),
				PointOnCircle(
					center,
					radius - 32,
					GaugeStartAngle + GaugeSweepAngle ),
				muted_text_brush,
				11,
				true );
			
			// The zero label appears only when the range strictly contains 0, 38 px inward and in
			// the brighter text brush, independently of ZeroCentered.
			if ( Minimum < 0 && Maximum > 0 )
			{
				double zero_norm =
					Normalize( 0.0, Minimum, Maximum );

				double zero_angle =
					GaugeStartAngle +
					GaugeSweepAngle * zero_norm;

				DrawSmallText(
					dc,
					"0",
					PointOnCircle(
						center,
						radius - 38,
						zero_angle ),
					text_brush,
					11,
					true );
			}
			
		}

		// --------------------------------------------------

		void DrawNeedle(
			DrawingContext dc,
			Point center,
			double radius,
			double norm,
			Pen pen )
		{
			// The hub point lies 8 px from the centre on the opposite side (angle + 180), so the
			// needle pokes slightly past the centre, and the tip stops 20 px short of the track. A
			// wider translucent white line under the accent line acts as an outline, and the dark
			// disc with the accent stroke covers the point where the needle crosses the centre.
			double angle =
				GaugeStartAngle +
				GaugeSweepAngle * norm;

			Point hub =
				PointOnCircle(
					center,
					8,
					angle + 180 );

			Point tip =
				PointOnCircle(
					center,
					radius - 20,
					angle );

			dc.DrawLine(
				new Pen(
					new SolidColorBrush(
						Color.FromArgb( 90, 255, 255, 255 ) ),
					pen.Thickness + 4.0 ),
				hub,
				tip );

			dc.DrawLine(
				pen,
				hub,
				tip );

			dc.DrawEllipse(
				new SolidColorBrush(
					Color.FromRgb(
						5,
						18,
						35 ) ),
				pen,
				center,
				6,
				6 );
		}

		// --------------------------------------------------

		void DrawCenterText(
			DrawingContext dc,
			Point center,
			double value,
			Brush text_brush )
		{
			// The value is rounded to a whole number and Unit is appended with no space, e.g. 42.4
			// with "%" gives "42%". The measured width centres it horizontally, and its top edge
			// sits 14 px below the gauge centre.
			FormattedText value_text =
				new FormattedText(
					value.ToString(
						"0",
						CultureInfo.InvariantCulture ) + Unit,
					CultureInfo.InvariantCulture,
					FlowDirection.LeftToRight,
					new Typeface( "Segoe UI Semibold" ),
					28,
					AccentBrush );

			Point value_origin =
				new Point(
					center.X - value_text.Width * 0.5,
					center.Y + 14 );

			dc.DrawText(
				value_text,
				value_origin );
		}

		// --------------------------------------------------

		void DrawCaption(
			DrawingContext dc,
			string caption,
			double w,
			double h,
			Brush brush )
		{
			FormattedText caption_text =
				new FormattedText(
					caption,
					CultureInfo.InvariantCulture,
					FlowDirection.LeftToRight,
					new Typeface( "Segoe UI Semibold" ),
					15,
					brush );

			// Centred on the measured width, with the bottom of the text 10 px above the bottom
			// edge; an empty caption gives zero-width text and draws nothing visible.
			Point origin =
				new Point(
					( w - caption_text.Width ) * 0.5,
					h - caption_text.Height - 10 );

			dc.DrawText(
				caption_text,
				origin );
		}

		// --------------------------------------------------

		void DrawSmallText(
			DrawingContext dc,
			string text,
			Point center,
			Brush brush,
			double size,
			bool centered )
		{
			FormattedText t =
				new FormattedText(
					text,
					CultureInfo.InvariantCulture,
					FlowDirection.LeftToRight,
					new Typeface( "Segoe UI" ),
					size,
					brush );

			Point pos = center;

			// When centered, the given point becomes the middle of the text box; otherwise it is
			// the text's top-left corner.
			if ( centered )
			{
				pos = new Point(
					center.X - t.Width * 0.5,
					center.Y - t.Height * 0.5 );
			}

			dc.DrawText( t, pos );
		}

		// --------------------------------------------------

		void DrawZeroMarker(
			DrawingContext dc,
			Point center,
			double radius,
			double zero_norm,
			Brush brush )
		{
			double angle =
				GaugeStartAngle +
				GaugeSweepAngle * zero_norm;

			Point outer =
				PointOnCircle(
					center,
					radius + 12,
					angle );

			Point inner =
				PointOnCircle(
					center,
					radius - 18,
					angle );

			dc.DrawLine(
				new Pen(
					brush,
					2.0 ),
				outer,
				inner );
		}
		
		// --------------------------------------------------

		void DrawArc(
			DrawingContext dc,
			Point center,
			double radius,
			double start_norm,
			double end_norm,
			Pen pen )
		{
			// The fractions are clamped so no arc leaves the track, and spans under 0.0001 are
			// skipped; for example, ZeroCentered with Value 0 draws no value arc.
			start_norm =
				Clamp( start_norm, 0.0, 1.0 );

			end_norm =
				Clamp( end_norm, 0.0, 1.0 );

			if (
				Math.Abs(
					start_norm - end_norm ) < 0.0001 )
			{
				return;
			}

			double angle0 =
				GaugeStartAngle +
				GaugeSweepAngle * start_norm;

			double angle1 =
				GaugeStartAngle +
				GaugeSweepAngle * end_norm;

			// Higher fractions lie clockwise on screen, so the sweep direction follows whether the
			// end is above the start.
			bool clockwise = end_norm >= start_norm;

			// An ArcTo given only endpoints and a radius fits two possible arcs, and large_arc
			// picks the longer one. The full track spans 240° and takes the large arc; with
			// -50..50 and Value -25, the arc runs from 270° to 210°, a 60° small arc drawn
			// counterclockwise.
			bool large_arc =
				Math.Abs(
					angle1 - angle0 ) > 180.0;

			Point p0 =
				PointOnCircle(
					center,
					radius,
					angle0 );

			Point p1 =
				PointOnCircle(
					center,
					radius,
					angle1 );

			StreamGeometry geometry =
				new StreamGeometry();

			using (
				StreamGeometryContext sgc =
					geometry.Open() )
			{
				// The figure is open and unfilled and the arc segment is stroked, so only the pen
				// outline is drawn.
				sgc.BeginFigure(
					p0,
					false,
					false );

				sgc.ArcTo(
					p1,
					new Size(
						radius,
						radius ),
					0.0,
					large_arc,
					clockwise
						? SweepDirection.Clockwise
						: SweepDirection.Counterclockwise,
					true,
					false );
			}

			// Freezing makes the geometry read-only, so WPF can use it without tracking changes.
			geometry.Freeze();

			dc.DrawGeometry(
				null,
				pen,
				geometry );
		}

		// --------------------------------------------------

		static Point PointOnCircle(
			Point center,
			double radius,
			double angle )
		{
			// Converts degrees to radians; with y growing downward, 90° is directly below the
			// centre, and 150° at radius 10 gives (X - 8.66, Y + 5).
			double rad =
				angle * Math.PI / 180.0;

			return new Point(
				center.X +
					Math.Cos( rad ) * radius,
				center.Y +
					Math.Sin( rad ) * radius );
		}

		static double Normalize(
			double value,
			double min,
			double max )
		{
			// Ranges narrower than 0.0001 return 0 instead of dividing by nearly zero; other
			// results are clamped, so 150 on a 0..100 scale gives 1.
			if (
				Math.Abs(
					max - min ) < 0.0001 )
			{
				return 0;
			}

			return Clamp(
				( value - min ) / ( max - min ),
				0,
				1 );
		}

		static double Clamp(
			double value,
			double min,
			double max )
		{
			// The lower bound is tested first.
			if ( value < min )
			{
				return min;
			}

			if ( value > max )
			{
				return max;
			}

			return value;
		}

		static Brush CreateOpacityBrush(
			Brush source,
			double opacity )
		{
			// For a solid brush the RGB is kept and the alpha is replaced by 255 × opacity
			// truncated to a byte (0.35 gives 89), ignoring the source's own alpha. Any other
			// brush type falls back to a fixed blue at the same alpha. The result is frozen.
			SolidColorBrush solid =
				source as SolidColorBrush;

			if ( solid == null )
			{
				SolidColorBrush fallback =
					new SolidColorBrush(
						Color.FromArgb(
							(byte)( 255 * opacity ),
							0,
							160,
							255 ) );

				fallback.Freeze();

				return fallback;
			}

			Color c =
				solid.Color;

			SolidColorBrush result =
				new SolidColorBrush(
					Color.FromArgb(
						(byte)( 255 * opacity ),
						c.R,
						c.G,
						c.B ) );

			result.Freeze();

			return result;
		}
	}
}
