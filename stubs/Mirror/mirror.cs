// Plain stand-in for the Mirror networking layer, which can't be had here. No network: a Command or a
// ClientRpc runs where it is called, as on a host; the scene sets isLocalPlayer, isServer and isClientOnly.
using System;
using UnityEngine;

namespace Mirror;

public class NetworkBehaviour : MonoBehaviour
{
    public bool isLocalPlayer { get; set; }
    public bool isServer { get; set; }
    public bool isClientOnly { get; set; }
}

public class CommandAttribute : Attribute
{
    public bool requiresAuthority = true;
}

public class ClientRpcAttribute : Attribute
{
}
