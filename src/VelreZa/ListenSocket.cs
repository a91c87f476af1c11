/*
 * Subclasses TcpListener to expose its protected Active flag, reporting whether listening has
 * started.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace VelreZa {
    class ListenSocket : TcpListener {

        public ListenSocket(IPAddress localaddr, Int32 port)
            : base(localaddr, port) {
        }

        /// <summary>
        /// True after Start() and false again after Stop().
        /// </summary>
        public bool isListeningNow() {
            return this.Active;
        }

    }

}
