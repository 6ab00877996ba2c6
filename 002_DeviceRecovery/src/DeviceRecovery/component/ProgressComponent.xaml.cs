namespace DeviceRecovery.component {

  /** horizontal progress bar from 0 to 100. */
  public partial class ProgressComponent {
    public ProgressComponent() {
      InitializeComponent();
    }

    public double Value {
      get { return bar.Value; }
      set { bar.Value = value; }
    }
  }
}
