/*
 * Picks the remote implementation for a RemoteType.
 */
using Lib.Remote.Udp;

namespace Lib.Remote
{
    public static class RemoteFactory
    {
        public static RemoteBase CreateRemote(RemoteType remoteType)
        {
            switch (remoteType)
            {
                case RemoteType.RC10:
                    return new RC10();
                // Every value other than RC10, including undefined ones, yields an RC100.
                default:
                    return new RC100();
                    
            }
        }

    }
}
