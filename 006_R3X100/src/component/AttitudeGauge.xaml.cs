/*
 * Draws an attitude indicator whose horizon, roll pointer and digital readouts follow the Roll and
 * Pitch dependency properties. Every change to Roll, Pitch, MaxPitch or PitchPixelsPerDegree calls
 * updateAttitude. That method normalizes roll, clamps pitch and writes the results into the named
 * transforms and text blocks, while ShowDigitalValues separately toggles the readout grid. Both
 * update methods return early while their named elements are null, and onLoaded applies the
 * current values once the control has loaded. setAttitude lets code on any thread feed in new
 * angles by marshalling the call to the control's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace R3X_1_0_0.component
{
    public partial class AttitudeGauge : UserControl
    {
        /// <summary>
        /// Roll is in degrees; any value is accepted and then wrapped by updateAttitude.
        /// </summary>
        public static readonly DependencyProperty RollProperty = DependencyProperty.Register(
            "Roll",
            typeof(double),
            typeof(AttitudeGauge),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, onAttitudePropertyChanged));

        public static readonly DependencyProperty PitchProperty = DependencyProperty.Register(
            "Pitch",
            typeof(double),
            typeof(AttitudeGauge),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, onAttitudePropertyChanged));

        /// <summary>
        /// Largest pitch magnitude shown. updateAttitude uses its absolute value and holds it at 1
        /// or more.
        /// </summary>
        public static readonly DependencyProperty MaxPitchProperty = DependencyProperty.Register(
            "MaxPitch",
            typeof(double),
            typeof(AttitudeGauge),
            new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender, onAttitudePropertyChanged));

        /// <summary>
        /// Vertical shift of the pitch layer per degree of pitch, held at 0.1 or more.
        /// </summary>
        public static readonly DependencyProperty PitchPixelsPerDegreeProperty = DependencyProperty.Register(
            "PitchPixelsPerDegree",
            typeof(double),
            typeof(AttitudeGauge),
            new FrameworkPropertyMetadata(4.5, FrameworkPropertyMetadataOptions.AffectsRender, onAttitudePropertyChanged));

        public static readonly DependencyProperty ShowDigitalValuesProperty = DependencyProperty.Register(
            "ShowDigitalValues",
            typeof(bool),
            typeof(AttitudeGauge),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, onShowDigitalValuesPropertyChanged));

        /// <summary>
        /// The default is one frozen brush shared by every gauge. No change callback is registered,
        /// so changing this property does not run updateAttitude.
        /// </summary>
        public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register(
            "AccentBrush",
            typeof(Brush),
            typeof(AttitudeGauge),
            new FrameworkPropertyMetadata(createAccentBrush(), FrameworkPropertyMetadataOptions.AffectsRender));

        public AttitudeGauge()
        {
            InitializeComponent();
            Loaded += onLoaded;
        }

        public double Roll
        {
            get { return (double)GetValue(RollProperty); }
            set { SetValue(RollProperty, value); }
        }

        public double Pitch
        {
            get { return (double)GetValue(PitchProperty); }
            set { SetValue(PitchProperty, value); }
        }

        public double MaxPitch
        {
            get { return (double)GetValue(MaxPitchProperty); }
            set { SetValue(MaxPitchProperty, value); }
        }

        public double PitchPixelsPerDegree
        {
            get { return (double)GetValue(PitchPixelsPerDegreeProperty); }
            set { SetValue(PitchPixelsPerDegreeProperty, value); }
        }

        public bool ShowDigitalValues
        {
            get { return (bool)GetValue(ShowDigitalValuesProperty); }
            set { SetValue(ShowDigitalValuesProperty, value); }
        }

        public Brush AccentBrush
        {
            get { return (Brush)GetValue(AccentBrushProperty); }
            set { SetValue(AccentBrushProperty, value); }
        }

        #region "Public"
        /// <summary>
        /// Can be called from a worker thread. Off the UI thread, the call queues itself on the
        /// dispatcher and returns at once, so the values apply later. SetCurrentValue changes the
        /// values without removing any binding or style setter on Roll and Pitch.
        /// </summary>
        public void setAttitude(double roll, double pitch)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => setAttitude(roll, pitch)));
                return;
            }

            SetCurrentValue(RollProperty, roll);
            SetCurrentValue(PitchProperty, pitch);
        }
        #endregion

        #region "Private"
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            updateAttitude();
            updateDigitalValuesVisibility();
        }

        private void updateAttitude()
        {
            // Skips the update while any named element is null; onLoaded runs it again later.
            if (RollTransform == null || RollPointerTransform == null || PitchTransform == null ||
                RollValueText == null || PitchValueText == null)
                return;

            double normalizedRoll = normalizeAngle(Roll);
            // For example, a MaxPitch of -30 gives a bound of 30, so a Pitch of 45 is shown as 30.
            // A MaxPitch of 0 gives a bound of 1.
            double boundedMaxPitch = Math.Max(1.0, Math.Abs(MaxPitch));
            double boundedPitch = clamp(Pitch, -boundedMaxPitch, boundedMaxPitch);
            double pitchPixelsPerDegree = Math.Max(0.1, PitchPixelsPerDegree);

            // The horizon turns opposite to the roll while the pointer turns with it. With the
            // default 4.5 pixels per degree, a pitch of 20 moves the pitch layer 90 pixels down.
            RollTransform.Angle = -normalizedRoll;
            RollPointerTransform.Angle = normalizedRoll;
            PitchTransform.Y = boundedPitch * pitchPixelsPerDegree;

            RollValueText.Text = formatAngle(normalizedRoll, false);
            // The readout shows the clamped pitch, not the raw property value.
            PitchValueText.Text = formatAngle(boundedPitch, true);
        }

        private void updateDigitalValuesVisibility()
        {
            if (DigitalValuesGrid == null)
                return;

            DigitalValuesGrid.Visibility = ShowDigitalValues ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void onAttitudePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            AttitudeGauge gauge = dependencyObject as AttitudeGauge;

            if (gauge != null)
                gauge.updateAttitude();
        }

        private static void onShowDigitalValuesPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            AttitudeGauge gauge = dependencyObject as AttitudeGauge;

            if (gauge != null)
                gauge.updateDigitalValuesVisibility();
        }

        /// <summary>
        /// Maps any finite angle into the range -180 to 180: 190 gives -170, -190 gives 170, and
        /// 540 gives 180. NaN and infinities become 0.
        /// </summary>
        private static double normalizeAngle(double angle)
        {
            if (double.IsNaN(angle) || double.IsInfinity(angle))
                return 0.0;

            angle %= 360.0;

            if (angle > 180.0)
                angle -= 360.0;
            else if (angle < -180.0)
                angle += 360.0;

            return angle;
        }

        /// <summary>
        /// Non-finite values become 0 rather than being clamped to a bound, so a NaN pitch is shown
        /// as level.
        /// </summary>
        private static double clamp(double value, double minimum, double maximum)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return 0.0;

            if (value < minimum)
                return minimum;

            if (value > maximum)
                return maximum;

            return value;
        }

        /// <summary>
        /// Rounds to whole degrees, with halves going away from zero (2.5 becomes 3, -2.5 becomes
        /// -3), and appends a degree sign. The three-section format prints a '+' on positive values
        /// only when requested, and prints zero as plain 0.
        /// </summary>
        private static string formatAngle(double value, bool showPositiveSign)
        {
            double roundedValue = Math.Round(value, MidpointRounding.AwayFromZero);

            // Forces any value that rounds to zero, including negative zero, to exactly 0.0 so
            // that it formats as 0.
            if (Math.Abs(roundedValue) < 0.5)
                roundedValue = 0.0;

            string format = showPositiveSign ? "+0;-0;0" : "0;-0;0";

            return roundedValue.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "°";
        }

        private static Brush createAccentBrush()
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(255, 118, 0));
            brush.Freeze();
            return brush;
        }
        #endregion
    }
}
