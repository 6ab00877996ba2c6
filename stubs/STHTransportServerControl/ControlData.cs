// Stand-in for the vendor's transport server client library: what a client logs in with.
namespace STHTransportServerControl
{
    public class ControlData
    {
        public string Application { get; set; }
        public string Description { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
