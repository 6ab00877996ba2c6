// Stand-in for the vendor's control library (STHControls / STHControlsR3XDISPATCHER), which is not in the repository:
// a yes/no question; ShowDialog gives true on yes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace STHControls.dialog
{
    public class QuestionWindow : Window
    {
        private readonly TextBlock text;

        public string Text
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public QuestionWindow()
        {
            Button yes = new Button { Content = STHControlManager.translate("Yes", "Ja") };
            Button no = new Button { Content = STHControlManager.translate("No", "Nein") };
            yes.Click += (sender, e) => DialogResult = true;
            no.Click += (sender, e) => DialogResult = false;
            Ellipse circle;
            TextBlock sign;
            UIElement icon = DialogLayout.icon(out circle, out sign);
            circle.Fill = Brushes.SteelBlue;
            sign.Text = "?";
            text = DialogLayout.create(this, icon, yes, no);
        }

        /// <summary>A position given by the caller (Left/Top) is kept; otherwise the question is centred on its owner.</summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == LeftProperty || e.Property == TopProperty)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
            }
        }
    }
}
