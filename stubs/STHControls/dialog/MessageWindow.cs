// Stand-in for the vendor's control library (STHControls), which is not in the repository: a message with an icon and OK.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace STHControls.dialog
{
    public class MessageWindow : Window
    {
        public new enum Icon { INFO, ERROR, WARNING }

        private readonly TextBlock text;
        private readonly Ellipse circle;
        private readonly TextBlock sign;
        private Icon iconType;

        public string Text
        {
            get { return text.Text; }
            set { text.Text = value; }
        }

        public Icon IconType
        {
            get { return iconType; }
            set
            {
                iconType = value;
                circle.Fill = value == Icon.ERROR ? Brushes.Firebrick : value == Icon.WARNING ? Brushes.Orange : Brushes.SteelBlue;
                sign.Text = value == Icon.INFO ? "i" : "!";
            }
        }

        public MessageWindow()
        {
            Button ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (sender, e) => Close();
            text = DialogLayout.create(this, DialogLayout.icon(out circle, out sign), ok);
            IconType = Icon.INFO;
        }
    }
}
