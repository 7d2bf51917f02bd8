// Stand-in for Plugin.Connectivity: the phone's network switch (PhoneState.SetNetwork).
using System;
using DrateRix.Stubs;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation
    {
        public bool IsConnected
        {
            get { return PhoneState.IsConnected; }
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal void RaiseConnectivityChanged(bool isConnected)
        {
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = isConnected });
        }
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
