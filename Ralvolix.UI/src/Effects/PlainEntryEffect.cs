/*
 * Routes to the platform effect registered as PlainEntryEffect in the app's effects group.
 */
using Xamarin.Forms;

namespace Ralvolix.UI.Effects
{
    public class PlainEntryEffect : RoutingEffect
    {
        public PlainEntryEffect() : base($"{Constants.EffectsResolutionGroupName}.{nameof(PlainEntryEffect)}")
        {
        }
    }
}
