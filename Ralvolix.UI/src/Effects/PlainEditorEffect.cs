/*
 * Routes to the platform effect registered as PlainEditorEffect in the app's effects group.
 */
using Xamarin.Forms;

namespace Ralvolix.UI.Effects
{
    public class PlainEditorEffect : RoutingEffect
    {
        public PlainEditorEffect() : base($"{Constants.EffectsResolutionGroupName}.{nameof(PlainEditorEffect)}")
        {
        }
    }
}
