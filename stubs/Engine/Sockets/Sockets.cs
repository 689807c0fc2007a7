// Stand-in for LostPolygon's System.Net socket library the game was built with (the socket types
// MatchServer uses to talk to the match server): each type hands on to System.Net /
// System.Net.Sockets, so connections are real TCP. Only the members src/ calls are here.
// Note: inside these namespaces "System" means LostPolygon.System, hence the global:: prefixes.

namespace LostPolygon.System.Net
{
    public class IPAddress
    {
        internal readonly global::System.Net.IPAddress inner;

        private IPAddress(global::System.Net.IPAddress inner)
        {
            this.inner = inner;
        }

        public static IPAddress Parse(string ipString)
        {
            return new IPAddress(global::System.Net.IPAddress.Parse(ipString));
        }
    }

    public class IPEndPoint
    {
        internal readonly global::System.Net.IPEndPoint inner;

        public IPEndPoint(IPAddress address, int port)
        {
            inner = new global::System.Net.IPEndPoint(address.inner, port);
        }
    }
}

namespace LostPolygon.System.Net.Sockets
{
    using AsyncCallback = global::System.AsyncCallback;
    using IAsyncResult = global::System.IAsyncResult;
    using Real = global::System.Net.Sockets;

    // Same values as System.Net.Sockets, so they convert by cast.
    public enum AddressFamily { InterNetwork = 2 }

    public enum SocketType { Stream = 1 }

    public enum ProtocolType { Tcp = 6 }

    public enum SocketFlags { None = 0 }

    public class SocketException : global::System.Exception
    {
        public SocketException(string message, global::System.Exception inner) : base(message, inner)
        {
        }
    }

    public class Socket
    {
        private readonly Real.Socket inner;

        public Socket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            inner = new Real.Socket((Real.AddressFamily)addressFamily, (Real.SocketType)socketType,
                (Real.ProtocolType)protocolType);
        }

        // The IAsyncResult's AsyncState is the state given here (MatchServer passes the Socket).
        public IAsyncResult BeginConnect(IPEndPoint remoteEP, AsyncCallback callback, object state)
        {
            return inner.BeginConnect(remoteEP.inner, callback, state);
        }

        // Throws SocketException when the connection failed (also when the socket was closed first).
        public void EndConnect(IAsyncResult asyncResult)
        {
            try
            {
                inner.EndConnect(asyncResult);
            }
            catch (Real.SocketException e)
            {
                throw new SocketException(e.Message, e);
            }
            catch (global::System.ObjectDisposedException e)
            {
                throw new SocketException("The socket was closed before the connection completed.", e);
            }
        }

        public int Send(byte[] buffer)
        {
            try
            {
                return inner.Send(buffer);
            }
            catch (Real.SocketException e)
            {
                throw new SocketException(e.Message, e);
            }
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags,
            AsyncCallback callback, object state)
        {
            return inner.BeginReceive(buffer, offset, size, (Real.SocketFlags)socketFlags, callback, state);
        }

        // The number of bytes read; 0 when the other side closed the connection.
        public int EndReceive(IAsyncResult asyncResult)
        {
            try
            {
                return inner.EndReceive(asyncResult);
            }
            catch (Real.SocketException e)
            {
                throw new SocketException(e.Message, e);
            }
        }

        // Ends the connection gracefully when there is one, then frees the socket.
        public void Close()
        {
            try
            {
                if (inner.Connected) inner.Shutdown(Real.SocketShutdown.Both);
            }
            catch (global::System.Exception)
            {
            }
            inner.Close();
        }
    }
}
