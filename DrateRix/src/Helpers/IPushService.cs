/*
 * Defines a contract whose implementations expose one parameterless Register call that returns
 * nothing.
 */
using Newtonsoft.Json;

using Xamarin.Forms;

namespace DrateRix.Helpers {
    public interface IPushService {
        void Register ();
    }
}
