/*
 * Routes to the platform effect registered as FocusEffect in the app's effects resolution group.
 */
using Xamarin.Forms;

namespace Ralvolix.UI.Effects
{
    public class FocusEffect : RoutingEffect
    {
        public FocusEffect() : base($"{Constants.EffectsResolutionGroupName}.{"FocusEffect"}")
        {
        }
    }

}
