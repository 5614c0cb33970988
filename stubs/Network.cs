// Not Unity's: the host's network state. It sets Application.internetReachability and tells the
// stand-ins that listen (the native downloader) when it changes.
using System;
using UnityEngine;

namespace StandIn
{
    public static class Network
    {
        public static bool Wifi { get; private set; } = true;
        public static bool Data { get; private set; }
        public static event Action Changed;

        public static void Set(bool wifi, bool data)
        {
            Wifi = wifi;
            Data = data;
            Application.internetReachability = wifi ? NetworkReachability.ReachableViaLocalAreaNetwork
                : data ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.NotReachable;
            Changed?.Invoke();
        }

        /// <summary>For a new run of the host: Wi-Fi, no listeners.</summary>
        public static void Reset() { Changed = null; Set(true, false); }
    }
}
