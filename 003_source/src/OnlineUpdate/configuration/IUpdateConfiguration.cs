using System.Collections.Generic;

namespace OnlineUpdate.configuration
{
    public interface IUpdateConfiguration
    {
        string DisplayName { get; }

        List<UpdateServer> UpdateServerList { get; }
    }
}
