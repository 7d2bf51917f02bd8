// Stand-in for Plugin.Toasts (Toasts.Forms.Plugin): a toast is shown on the phone's screen.
using System;
using System.Threading.Tasks;
using DrateRix.Stubs;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Success,
        Warning,
        Error
    }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }

    public class ToastNotificatorImplementation : IToastNotificator
    {
        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration)
        {
            // The type and duration are dropped here, while the plugin's toast uses them for its
            // look and for how long it shows.
            PhoneState.Show("toast: " + title + " " + description);
            return Task.FromResult(true);
        }
    }
}
