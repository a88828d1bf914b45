// Stand-in for the FishNet networking library: a connection and the behaviour that has an owner.
namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public bool IsLocalClient { get; set; }
    }
}

namespace FishNet.Object
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public FishNet.Connection.NetworkConnection Owner { get; set; }
    }
}
