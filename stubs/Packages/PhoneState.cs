// Stand-in for the phone's own state behind the plug-ins (network, GPS, camera, badge, screen messages); the device sets and reads it.
using System;
using System.Collections.Generic;
using Plugin.Connectivity;

namespace DrateRix.Stubs
{
    public static class PhoneState
    {
        public static bool IsConnected { get; private set; } = true;

        public static void SetNetwork(bool on)
        {
            if (on == IsConnected)
                return;
            IsConnected = on;
            CrossConnectivity.Current.RaiseConnectivityChanged(on);
        }

        // null = GPS off.
        public static double? Latitude;
        public static double? Longitude;

        // The picture the camera returns next (taken once); null = the user cancels.
        public static string NextPhoto;

        public static int Badge;

        // Lines the screen shows once ("toast: ...", "opens ..."); lock on it when adding.
        public static readonly List<string> Events = new List<string>();

        // The app's own folder: $HOME.
        internal static string Home
        {
            get { return Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify); }
        }

        internal static void Show(string line)
        {
            lock (Events)
                Events.Add(line);
        }
    }
}
