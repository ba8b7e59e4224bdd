using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace CyriBex
{
  internal class UDP
  {
    private class StateObject
    {
      public Socket workSocket;
      public const int BufferSize = 1024;
      public byte[] buffer = new byte[BufferSize];
    }

    private UdpClient _UDPClient;
    private IPAddress _IPAddress;
    private int _SendPort;
    private int _ReceivePort;
    private StateObject _SO;

    public UDP(IPAddress IPAdd, int SendPort, int ReceivePort)
    {
      this._IPAddress = IPAdd;
      this._SendPort = SendPort;
      this._ReceivePort = ReceivePort;
      // Port 0 lets the system pick a free local port for both sending and receiving.
      this._UDPClient = new UdpClient(0);
    }

    public bool SendByteArray(byte[] send)
    {
      try
      {
        IPEndPoint endPoint = new IPEndPoint(this._IPAddress, this._SendPort);
        this._UDPClient.Send(send, send.Length, endPoint);
        // A fresh state object per send, so ReceiveByteArray must follow SendByteArray or _SO is
        // null.
        this._SO = new StateObject();
        this._SO.workSocket = this._UDPClient.Client;
        return true;
      }
      catch
      {
        return false;
      }
    }

    public byte[] ReceiveByteArray()
    {
      try
      {
        EndPoint endPoint = new IPEndPoint(this._IPAddress, this._ReceivePort);
        // Waits at most 500000 microseconds (half a second) for data; the result is ignored, so a
        // timeout just falls through to the Available check below.
        this._SO.workSocket.Poll(500000, SelectMode.SelectRead);
        if (this._SO.workSocket.Available > 0)
        {
          // The socket stays open, so a reply that does not match can be followed by another
          // read; Close ends the exchange.
          this._SO.workSocket.ReceiveFrom(this._SO.buffer, ref endPoint);
        }
        // Returns the whole 1024-byte buffer whatever the reply length; with no reply it is all
        // zeros.
        return this._SO.buffer;
      }
      catch (Exception ex)
      {
        this._SO.workSocket.Shutdown(SocketShutdown.Both);
        this._SO.workSocket.Close();
        this._UDPClient.Close();
        MessageBox.Show(ex.ToString());
        return null;
      }
    }

    public void Close()
    {
      this._UDPClient.Close();
    }
  }
}
