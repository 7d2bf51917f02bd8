/*
 * Shared-code handle for a platform effect, resolved at runtime by the effect ID passed to the
 * base constructor.
 */
using Xamarin.Forms;

namespace DrateRix.Effects
{
    public class ShowHiddenEntryEffect : RoutingEffect
    {
        public ShowHiddenEntryEffect() : base("DrateRix.ShowHiddenEntryEffect") { }
    }
}
