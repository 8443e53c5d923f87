/*
 * Shows progress as up to five dots: each change to Progress hides every dot, then reveals a count
 * set by which thresholds the new value passes. Hiding first lets a lower value clear dots left by
 * an earlier, higher one.
 */
using Ralvolix.Core;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DotProgressBar : ContentView
    {
        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        /// <summary>
        /// The changed-callback recomputes the dots on each new value, from code or a binding; the
        /// default 0.0 shows none.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(
                "Progress",
                typeof(double),
                typeof(DotProgressBar),
                defaultValue: 0.0,
                propertyChanged: OnProgressChanged);

        public DotProgressBar()
        {
            InitializeComponent();
        }

        static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = bindable as DotProgressBar;
            var value = (double)newValue;

            Reset(instance);

            // These checks are independent, not else-if, so the highest threshold passed decides
            // the count. For example, 0.5 passes 0.4 and 0.2, showing Point1 and Point2. Exactly
            // 0.2 shows nothing because only this top test uses >=, and values above 1 show all
            // five.
            if (value >= 1)
            {
                instance.Point1.IsVisible = true;
                instance.Point2.IsVisible = true;
                instance.Point3.IsVisible = true;
                instance.Point4.IsVisible = true;
                instance.Point5.IsVisible = true;
            }
            if (value > 0.8)
            {
                instance.Point1.IsVisible = true;
                instance.Point2.IsVisible = true;
                instance.Point3.IsVisible = true;
                instance.Point4.IsVisible = true;
            }
            if (value > 0.6)
            {
                instance.Point1.IsVisible = true;
                instance.Point2.IsVisible = true;
                instance.Point3.IsVisible = true;
            }
            if (value > 0.4)
            {
                instance.Point1.IsVisible = true;
                instance.Point2.IsVisible = true;
            }
            if (value > 0.2)
            {
                instance.Point1.IsVisible = true;
            }
        }

        static void Reset(DotProgressBar control)
        {
            control.Point1.IsVisible = false;
            control.Point2.IsVisible = false;
            control.Point3.IsVisible = false;
            control.Point4.IsVisible = false;
            control.Point5.IsVisible = false;
        }
    }
}
