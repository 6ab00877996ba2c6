namespace R3X_1_0_0.communication.messages
{
    /// <summary>
    /// The R3X's configuration as the plug-in edits it, the root of the paths the data provider and the default
    /// values use: "easy.*" is sent to the device (system and mode messages), "expert.*" stays in the plug-in.
    /// </summary>
    public class Configuration
    {
        public EasyConfiguration easy = new EasyConfiguration();

        public ExpertConfiguration expert = new ExpertConfiguration();
    }

    public class ExpertConfiguration
    {
        public ExpertSystemConfiguration system = new ExpertSystemConfiguration();
    }

    public class ExpertSystemConfiguration
    {
        public int wingtype;
    }
}
