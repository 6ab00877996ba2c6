/*
 * Renders a scaled, glowing arc gauge in OnRender: layered rounded panels tinted by the accent
 * colour, a wide faint track and a base track, a value arc with a halo, ticks and labels drawn
 * over the arcs, a three-layer needle, a shadowed number and an uppercase caption. Most widths,
 * offsets and font sizes are multiplied by a scale factor based on a 170×145 reference layout, so
 * the drawing grows with the control. All properties are AffectsRender and trigger a full redraw.
 * Value is clamped to [Minimum, Maximum], normalized to 0..1 and mapped by every helper onto the
 * same 250-degree sweep.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace R3X_1_0_0.component
{
	public class NeonGaugeControl : FrameworkElement
	{
		// --------------------------------------------------
		// Dependency Properties
		// --------------------------------------------------

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register(
				"Minimum",
				typeof( double ),
				typeof( NeonGaugeControl ),
				new FrameworkPropertyMetadata(
					0.0,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register(
				"Maximum",
				typeof( double ),
				typeof( NeonGaugeControl ),
				new FrameworkPropertyMetadata(
					100.0,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof( double ),
				typeof( NeonGaugeControl ),
				new FrameworkPropertyMetadata(
					0.0,
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.Register(
				"Caption",
				typeof( string ),
				typeof( NeonGaugeControl ),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		public static readonly DependencyProperty UnitProperty =
			DependencyProperty.Register(
				"Unit",
				typeof( string ),
				typeof( NeonGaugeControl ),
				new FrameworkPropertyMetadata(
					"%",
					FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// AccentColor is a Color rather than a brush; OnRender builds every accent brush from it.
		/// Glow layers keep only its RGB with fixed alphas, while the value arc, needle and number
		/// use it unchanged.
		/// </summary>
		public static readonly DependencyProperty AccentColorProperty =
			DependencyProperty.Register(
				"AccentColor",
				typeof( Color ),
				typeof( NeonGaugeControl ),
				new FrameworkPropertyMetadata(
					Color.FromRgb( 0, 165, 255 ),
					FrameworkPropertyMetadataOptions.AffectsRender ) );
		/// <summary>
		/// When true the value arc runs from the position of 0 to the value instead of from the
		/// Minimum end.
		/// </summary>
		public static readonly DependencyProperty ZeroCenteredProperty =
			DependencyProperty.Register(
				"ZeroCentered",
				typeof( bool ),
				typeof( NeonGaugeControl ),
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

		public Color AccentColor
		{
			get
			{
				return (Color)GetValue( AccentColorProperty );
			}
			set
			{
				SetValue( AccentColorProperty, value );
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

		const double StartAngle = 145.0;
		/// <summary>
		/// 145° is lower left and 145 + 250 = 395 = 35° is lower right (y grows downward, so
		/// increasing angles turn clockwise), leaving a 110-degree gap centred straight below the
		/// centre.
		/// </summary>
		const double SweepAngle = 250.0;

		// --------------------------------------------------

		protected override void OnRender(
			DrawingContext dc )
		{
			base.OnRender( dc );

			double W = ActualWidth;
			double H = ActualHeight;

			// Controls under 80 px in either dimension render nothing at all.
			if ( W < 80 || H < 80 )
			{
				return;
			}

			// The tighter dimension sets the scale: 340×290 gives min(2, 2) = 2, while 340×145
			// gives min(2, 1) = 1. The panel's corner radius is 14 × scale.
			double scale = System.Math.Min( W / 170.0, H / 145.0 );
			double radius = 14.0 * scale;
			Color accent = AccentColor;
			// Both glows keep the accent's RGB with fixed alphas: 90 for the arc halo and needle
			// glow, 55 for the outermost panel fill.
			Color glow = Color.FromArgb( 90, accent.R, accent.G, accent.B );
			Color arc_glow = Color.FromArgb( 55, accent.R, accent.G, accent.B );
			Brush panel =
				new LinearGradientBrush(
					Color.FromRgb( 7, 19, 36 ),
					Color.FromRgb( 2, 9, 18 ),
					new Point( 0, 0 ),
					new Point( 1, 1 ) );
			// The radial brush fades from 60-alpha accent at the middle to fully transparent at
			// the edges of the rectangle it fills.
			Brush glow_brush =
				new RadialGradientBrush(
					Color.FromArgb( 60, accent.R, accent.G, accent.B ),
					Color.FromArgb( 0, 0, 0, 0 ) );
			Brush text =
				new SolidColorBrush(
					Color.FromRgb( 235, 242, 255 ) );
			Brush muted =
				new SolidColorBrush(
					Color.FromRgb( 140, 160, 185 ) );
			Brush tick_brush =
				new SolidColorBrush(
					Color.FromArgb( 110, 95, 125, 165 ) );
			Brush area_brush =
				new SolidColorBrush(
					Color.FromArgb( 120, 21, 38, 65 ) );
			Brush base_arc_brush =
				new SolidColorBrush(
					Color.FromArgb( 180, 8, 18, 34 ) );
			Brush value_brush =
				new SolidColorBrush( accent );
			Brush halo_brush =
				new SolidColorBrush( glow );

			Rect outer = new Rect( 1, 1, W - 2, H - 2 );

			// Four layers are painted in order: a translucent full-bounds fill with corner radius
			// + 3, the gradient panel inset 1 px with a 1.4 × scale accent border, a faint white
			// inner rim inset 3 px, and the radial glow inset 8 px. The insets are fixed pixels,
			// while the stroke widths scale.
			dc.DrawRoundedRectangle(
				new SolidColorBrush( arc_glow ),
				null,
				new Rect( 0, 0, W, H ),
				radius + 3,
				radius + 3 );
			dc.DrawRoundedRectangle(
				panel,
				new Pen(
					new SolidColorBrush(
						Color.FromArgb( 210, accent.R, accent.G, accent.B ) ),
					1.4 * scale ),
				outer,
				radius,
				radius );
			dc.DrawRoundedRectangle(
				null,
				new Pen(
					new SolidColorBrush(
						Color.FromArgb( 55, 255, 255, 255 ) ),
					1.0 * scale ),
				new Rect( 3, 3, W - 6, H - 6 ),
				radius - 2,
				radius - 2 );
			dc.DrawRoundedRectangle(
				glow_brush,
				null,
				new Rect( 8, 8, W - 16, H - 16 ),
				radius,
				radius );

			Point center =
				new Point(
					W * 0.5,
					H * 0.56 );

			// Example at 340×290: min(124.1, 113.1) = 113.1, and thickness is max(8, 18.1) = 18.1.
			double gauge_radius =
				System.Math.Min( W * 0.365, H * 0.39 );

			double thickness =
				System.Math.Max( 8.0, gauge_radius * 0.16 );

			double min_value = Minimum;
			double max_value = Maximum;

			// The clamped value is also what the centre text shows.
			double raw_value =
				Clamp( Value, min_value, max_value );

			double value_norm =
				Normalize( raw_value, min_value, max_value );

			double zero_norm =
				Normalize( 0.0, min_value, max_value );

			// The faint area track is 10 × scale wider than the ring (5 × scale on each side), and
			// the halo is 9 × scale wider, so both show as rims around the narrower arcs drawn
			// over them.
			Pen area_pen =
				CreatePen(
					area_brush,
					thickness + 10.0 * scale,
					true );

			Pen base_pen =
				CreatePen(
					base_arc_brush,
					thickness,
					true );

			Pen halo_pen =
				CreatePen(
					halo_brush,
					thickness + 9.0 * scale,
					true );

			Pen value_pen =
				CreatePen(
					value_brush,
					thickness,
					true );

			// Later drawing covers earlier: area track, base track, halo and value arc, then
			// ticks, needle and text.
			DrawArc(
				dc,
				center,
				gauge_radius,
				0.0,
				1.0,
				area_pen );

			DrawArc(
				dc,
				center,
				gauge_radius,
				0.0,
				1.0,
				base_pen );

			// A value below zero gives value_norm < zero_norm, and DrawArc then sweeps
			// counterclockwise from the zero position.
			if ( ZeroCentered )
			{
				DrawArc(
					dc,
					center,
					gauge_radius,
					zero_norm,
					value_norm,
					halo_pen );

				DrawArc(
					dc,
					center,
					gauge_radius,
					zero_norm,
					value_norm,
					value_pen );
			}
			else
			{
				DrawArc(
					dc,
					center,
					gauge_radius,
					0.0,
					value_norm,
					halo_pen );

				DrawArc(
					dc,
					center,
					gauge_radius,
					0.0,
					value_norm,
					value_pen );
			}

			// Ticks come after the arcs here, so tick lines overlay the value arc. The zero marker
			// is drawn inside DrawTicks.
			DrawTicks(
				dc,
				center,
				gauge_radius,
				thickness,
				tick_brush,
				muted,
				text,
				scale );

			DrawNeedle(
				dc,
				center,
				gauge_radius,
				value_norm,
				value_brush,
				halo_brush,
				scale );

			DrawCenterValue(
				dc,
				center,
				raw_value,
				value_brush,
				scale );

			DrawCaption(
				dc,
				W,
				H,
				Caption,
				text,
				scale );
		}

		// --------------------------------------------------

		void DrawTicks(
			DrawingContext dc,
			Point center,
			double radius,
			double ring_width,
			Brush tick_brush,
			Brush muted_brush,
			Brush text_brush,
			double scale )
		{
			// 24 divisions give 25 ticks about 10.42° apart; i % 6 == 0 makes i = 0, 6, 12, 18 and
			// 24 major ticks, every 62.5°.
			int division = 24;

			for ( int i = 0; i <= division; i++ )
			{
				double norm =
					(double)i / division;

				double angle =
					StartAngle +
					SweepAngle * norm;

				bool major = ( i % 6 == 0 );

				// The ring's edges lie at ±0.5 ring width, so ticks stick out 0.08 ring width
				// beyond the outer edge and reach 10 × scale (major) or 4 × scale (minor) past the
				// inner edge; with ring 18.1 and scale 2, a major tick runs from radius + 10.5 to
				// radius - 30.5.
				double outer =
					radius + ring_width * 0.58;

				double inner =
					radius - ring_width * 0.58 -
					( major ? 10.0 * scale : 4.0 * scale );

				Point p0 =
					PointOnCircle(
						center,
						outer,
						angle );

				Point p1 =
					PointOnCircle(
						center,
						inner,
						angle );

				Pen tick_pen =
					new Pen(
						tick_brush,
						major
							? 1.5 * scale
							: 0.8 * scale );

				dc.DrawLine(
					tick_pen,
					p0,
					p1 );
			}

			// Minimum and Maximum are shown as whole numbers, 33 × scale inside the ring at the
			// two ends of the sweep.
			DrawSmallText(
				dc,
				Minimum.ToString(
					"0",
					CultureInfo.InvariantCulture ),
				PointOnCircle(
					center,
					radius - 33 * scale,
					StartAngle ),
				muted_brush,
				10 * scale,
				true );

			DrawSmallText(
				dc,
				Maximum.ToString(
					"0",
					CultureInfo.InvariantCulture ),
				PointOnCircle(
					center,
					radius - 33 * scale,
					StartAngle + SweepAngle ),
				muted_brush,
				10 * scale,
				true );
			
			// The zero label and marker appear whenever the range strictly contains 0, whether or
			// not ZeroCentered is set. The marker runs from 0.68 ring width outside to 0.85
			// inside, longer than any tick at both ends.
			if ( Minimum < 0 && Maximum > 0 )
			{
				double zero_norm =
					Normalize( 0.0, Minimum, Maximum );

				double zero_angle =
					StartAngle +
					SweepAngle * zero_norm;

				DrawSmallText(
					dc,
					"0",
					PointOnCircle(
						center,
						radius - 36 * scale,
						zero_angle ),
					text_brush,
					10.5 * scale,
					true );

				Point p0 =
					PointOnCircle(
						center,
						radius + ring_width * 0.68,
						zero_angle );

				Point p1 =
					PointOnCircle(
						center,
						radius - ring_width * 0.85,
						zero_angle );

				dc.DrawLine(
					new Pen(
						text_brush,
						2.0 * scale ),
					p0,
					p1 );
			}
			
		}

		// --------------------------------------------------

		void DrawNeedle(
			DrawingContext dc,
			Point center,
			double radius,
			double norm,
			Brush accent_brush,
			Brush glow_brush,
			double scale )
		{
			// The hub point sits 0.12 × radius behind the centre and the tip 0.58 × radius in
			// front, well inside the ring; radius 113.1 gives a tip 65.6 from the centre and a hub
			// 13.6 behind it.
			double angle =
				StartAngle +
				SweepAngle * norm;

			Point hub =
				PointOnCircle(
					center,
					radius * 0.12,
					angle + 180 );

			Point tip =
				PointOnCircle(
					center,
					radius * 0.58,
					angle );

			// Three lines are drawn from widest to narrowest (8, 4 and 2.2 × scale), so the glow,
			// the accent core and a near-white highlight show as nested bands; these pens keep
			// flat caps.
			dc.DrawLine(
				new Pen(
					glow_brush,
					8 * scale ),
				hub,
				tip );

			dc.DrawLine(
				new Pen(
					accent_brush,
					4 * scale ),
				hub,
				tip );

			dc.DrawLine(
				new Pen(
					new SolidColorBrush(
						Color.FromArgb(
							210,
							245,
							250,
							255 ) ),
					2.2 * scale ),
				hub,
				tip );

			// The dark disc of radius 12 × scale covers the needle lines near the centre, and its
			// 6 × scale accent stroke straddles that radius. The smaller dark disc is drawn last,
			// on top.
			dc.DrawEllipse(
				new SolidColorBrush(
					Color.FromRgb( 1, 8, 18 ) ),
				new Pen(
					accent_brush,
					6 * scale ),
				center,
				12 * scale,
				12 * scale );

			dc.DrawEllipse(
				new SolidColorBrush(
					Color.FromRgb( 1, 8, 18 ) ),
				null,
				center,
				7 * scale,
				7 * scale );
		}

		// --------------------------------------------------

		void DrawCenterValue(
			DrawingContext dc,
			Point center,
			double value,
			Brush accent_brush,
			double scale )
		{
			// The value is rounded to a whole number with Unit appended, as in GaugeControl.
			string text =
				value.ToString(
					"0",
					CultureInfo.InvariantCulture ) + Unit;

			FormattedText shadow =
				CreateText(
					text,
					24 * scale,
					new SolidColorBrush(
						Color.FromArgb( 100, 0, 0, 0 ) ),
					"Segoe UI Semibold" );

			FormattedText main =
				CreateText(
					text,
					24 * scale,
					accent_brush,
					"Segoe UI Semibold" );

			// Both texts share the string and size, so the main text's width centres both. The
			// shadow is drawn first at a fixed, unscaled 2 px offset down and right, so the main
			// text covers all but its edge.
			Point origin =
				new Point(
					center.X - main.Width * 0.5,
					center.Y + 20 * scale );

			dc.DrawText(
				shadow,
				new Point(
					origin.X + 2,
					origin.Y + 2 ) );

			dc.DrawText(
				main,
				origin );
		}

		// --------------------------------------------------

		void DrawCaption(
			DrawingContext dc,
			double W,
			double H,
			string caption,
			Brush text_brush,
			double scale )
		{
			// A null or empty caption draws nothing.
			if ( string.IsNullOrEmpty( caption ) )
			{
				return;
			}

			// Upper-casing uses the invariant culture, so the result does not depend on the
			// current culture.
			FormattedText t =
				CreateText(
					caption.ToUpperInvariant(),
					15 * scale,
					text_brush,
					"Segoe UI Semibold" );

			Point origin =
				new Point(
					( W - t.Width ) * 0.5,
					H - t.Height - 8 * scale );

			dc.DrawText( t, origin );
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
				CreateText(
					text,
					size,
					brush,
					"Segoe UI" );

			Point pos = center;

			if ( centered )
			{
				pos = new Point(
					center.X - t.Width * 0.5,
					center.Y - t.Height * 0.5 );
			}

			dc.DrawText( t, pos );
		}

		/// <summary>
		/// Shared text factory with invariant culture and left-to-right flow; font is a family
		/// name.
		/// </summary>
		FormattedText CreateText(
			string text,
			double size,
			Brush brush,
			string font )
		{
			return new FormattedText(
				text,
				CultureInfo.InvariantCulture,
				FlowDirection.LeftToRight,
				new Typeface( font ),
				size,
				brush );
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
			start_norm =
				Clamp( start_norm, 0.0, 1.0 );

			end_norm =
				Clamp( end_norm, 0.0, 1.0 );

			// Both fractions are clamped to the track, and near-zero spans are skipped, for
			// example a zero-centered arc at Value 0.
			if (
				Math.Abs(
					start_norm - end_norm ) < 0.0001 )
			{
				return;
			}

			double angle0 =
				StartAngle +
				SweepAngle * start_norm;

			double angle1 =
				StartAngle +
				SweepAngle * end_norm;

			double angle_delta =
				Math.Abs(
					angle1 - angle0 );

			bool clockwise =
				end_norm >= start_norm;

			// Spans over 180° need the large-arc flag, because the endpoints and radius alone fit
			// two arcs; the full 250° track takes it.
			bool large_arc =
				angle_delta > 180.0;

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

			geometry.Freeze();

			dc.DrawGeometry(
				null,
				pen,
				geometry );
		}

		/// <summary>
		/// Every call in this class passes round = true, so all arc pens get rounded ends.
		/// </summary>
		static Pen CreatePen(
			Brush brush,
			double width,
			bool round )
		{
			Pen pen =
				new Pen(
					brush,
					width );

			if ( round )
			{
				pen.StartLineCap =
					PenLineCap.Round;

				pen.EndLineCap =
					PenLineCap.Round;
			}

			return pen;
		}

		// --------------------------------------------------

		static Point PointOnCircle(
			Point center,
			double radius,
			double angle )
		{
			// Converts degrees to radians; with y downward, 90° points straight below the centre.
			double rad =
				angle * Math.PI / 180.0;

			return new Point(
				center.X + Math.Cos( rad ) * radius,
				center.Y + Math.Sin( rad ) * radius );
		}

		static double Normalize(
			double value,
			double min,
			double max )
		{
			// A range under 0.0001 yields 0 to avoid dividing by nearly zero; the result is
			// otherwise clamped to 0..1.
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
	}
}
