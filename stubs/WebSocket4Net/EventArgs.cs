// Stands in for WebSocket4Net (and the SuperSocket.ClientEngine types it brings): the event argument types.
using System;

namespace WebSocket4Net
{
    public class ConnectedEventArgs : EventArgs
    {
        public ConnectedEventArgs(string localAddress)
        {
            LocalAddress = localAddress;
        }

        public string LocalAddress { get; private set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public class ClosedEventArgs : EventArgs
    {
        public ClosedEventArgs(short code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public short Code { get; private set; }

        public string Reason { get; private set; }
    }
}

namespace SuperSocket.ClientEngine
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
