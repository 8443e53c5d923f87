/*
 * Declares a two-value Direction enum, Clockwise or Anticlockwise, in the controls namespace.
 */
using SkiaSharp.Views.Forms;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace Ralvolix.UI.Controls
{
    public enum Direction
    {
        Clockwise,
        Anticlockwise
    };
}
