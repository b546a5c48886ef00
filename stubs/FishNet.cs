/*
 * Stand-in for FishNet's network manager, which no registry serves: whether this instance is the
 * server. The example or a test sets InstanceFinder.NetworkManager; null means no network.
 */
namespace Il2CppFishNet.Managing
{
    public class NetworkManager : UnityEngine.Object
    {
        public bool IsServer { get; set; }
    }
}

namespace Il2CppFishNet
{
    public static class InstanceFinder
    {
        public static Managing.NetworkManager NetworkManager { get; set; }
    }
}
