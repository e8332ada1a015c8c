using UnityEngine;
using UnityEngine.Networking;
using System;

namespace TormeTec {
    /// <summary>
    /// Provides networking utilities.
    /// </summary>
    public static class NetworkHelper
    {

        /// <summary>
        /// RunOnServerAndClient, uses plumbing to call a function on both the server and the client.
        /// </summary>
        /// <param name="action"></param>
        public static void RunOnServerAndClient(Action action)
        {
            //Run the given function on this computer
            action();

            //Run the given action through the client RPC
            GenericRpc(action);
        }


        /// <summary>
        /// Runs the given action, marked as a client RPC.
        /// </summary>
        [ClientRpc]
        public static void GenericRpc(Action action)
        {
            // The server has already run it; the RPC's run is the clients'. The action is invoked
            // directly, so a null action throws here.
            if (!NetworkServer.active)
                action();
        }

    }
}
