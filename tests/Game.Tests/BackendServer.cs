using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using aldetor;
using aldetor.brabemex;
using aldetor.transaction;
using UnityEngine;

namespace Game.Tests
{
    // The game's backend stand-in (stubs/Server) in this process, on a free port of this machine; the game's
    // ".example" requests go to it until it is disposed.
    public sealed class BackendServer : IDisposable
    {
        public readonly global::Server.Backend Backend;
        private readonly HttpListener listener;
        private readonly Thread thread;

        // As the server's --devmsg FILE, --broadcast FILE and --app-version V.
        public BackendServer(string _devMsgFile = null, string _broadcastFile = null, string _appVersion = "0.0.0")
        {
            Backend = new global::Server.Backend(_devMsgFile, _broadcastFile, _appVersion, null);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener = global::Server.Program.Listen(port);
            thread = new Thread(() => global::Server.Program.Serve(listener, Backend)) { IsBackground = true };
            thread.Start();
            WWW.BackendUrl = "http://localhost:" + port;
        }

        // The server's latest transaction id for the player.
        public ulong LatestTransaction(string _userId)
        {
            return Backend.Accounts.ById(_userId).LatestTransaction;
        }

        // Runs frames until the server holds every transaction of the game and the game has acknowledged them.
        public void WaitForSync()
        {
            TransactionDBManager db = TransactionDBManager.Instance;
            FrameLoop.RunUntil(() => LatestTransaction(BrabeMexUserService.Instance.UserId) == db.LatestLiveTransaction
                && db.LatestAckTransaction == db.LatestLiveTransaction, TimeSpan.FromSeconds(30));
        }

        public void Dispose()
        {
            listener.Stop();
            thread.Join();
            listener.Close();
        }
    }
}
