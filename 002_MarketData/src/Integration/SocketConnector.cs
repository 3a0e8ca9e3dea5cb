/*
 * Wraps an already-connected socket in a TcpClient so it can be used through that API.
 */
using System.Net.Sockets;


namespace MarketData.Integration
{
    public class SocketConnector
    : TcpClient
    {
        public SocketConnector(Socket serverSocket)
        {
            this.Client = serverSocket;
        }
    }
}
