// The device window's pages of configuration values (ConfigPage), one provider each in the namespace R3XFrame names.

namespace R3X_1_0_0.pages.receiver
{
    public class ReceiverPageProvider : ToolbarPageProvider
    {
        public ReceiverPageProvider(R3XFrame frame) : base("PAGE_RECEIVER", "toolbar_receiver", () => new ConfigPage("easy.system.rx.")) { }
    }
}

namespace R3X_1_0_0.pages.telemetry
{
    public class TelemetryPageProvider : ToolbarPageProvider
    {
        public TelemetryPageProvider(R3XFrame frame) : base("PAGE_TELEMETRY", "toolbar_telemetry", () => new ConfigPage("easy.system.telemetry")) { }
    }
}

namespace R3X_1_0_0.pages.servo
{
    public class ServoPageProvider : ToolbarPageProvider
    {
        public ServoPageProvider(R3XFrame frame) : base("PAGE_SERVO", "toolbar_servo", () => new ConfigPage("easy.system.servo")) { }
    }
}

namespace R3X_1_0_0.pages.sensor
{
    public class SensorPageProvider : ToolbarPageProvider
    {
        public SensorPageProvider(R3XFrame frame) : base("PAGE_SENSOR", "toolbar_sensor", () => new ConfigPage("easy.system.sensor.")) { }
    }
}

namespace R3X_1_0_0.pages.settings
{
    public class SettingsPageProvider : ToolbarPageProvider
    {
        public SettingsPageProvider(R3XFrame frame)
            : base("PAGE_SETTINGS", "toolbar_settings", () => new ConfigPage("easy.system.configlevel", "easy.system.language", "easy.system.osd.")) { }
    }
}

namespace R3X_1_0_0.pages.mode
{
    /// <summary>Mode 1 or 2 (easy.mode.0 / easy.mode.1).</summary>
    public class ModePageProvider : ToolbarPageProvider
    {
        public ModePageProvider(R3XFrame frame, int mode)
            : base("PAGE_MODE" + mode, "toolbar_mode" + mode, () => new ConfigPage("easy.mode." + (mode - 1) + ".")) { }
    }
}

namespace R3X_1_0_0.pages.rescue
{
    public class RescuePageProvider : ToolbarPageProvider
    {
        public RescuePageProvider(R3XFrame frame) : base("PAGE_RESCUE", "toolbar_rescue", () => new ConfigPage("easy.system.rx.rescue_channel")) { }
    }
}
