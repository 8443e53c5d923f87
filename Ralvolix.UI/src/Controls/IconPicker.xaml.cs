/*
 * Wraps a named inner picker in a grid and exposes bindable properties for an optional icon, a
 * placeholder, text colour, the item list and the selection, so pages can set them from XAML or
 * bindings. ItemDisplayBinding is the one value that goes straight to the inner picker, so
 * InnerPicker must exist before it is used.
 */
using System.Collections;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class IconPicker : Grid
{
    public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(nameof(IconSource),
        typeof(ImageSource), typeof(IconPicker), default);

    /// <summary>
    /// Defaults to false, so the icon stays hidden unless a caller turns it on.
    /// </summary>
    public static readonly BindableProperty IsIconVisibleProperty = BindableProperty.Create(nameof(IsIconVisible),
        typeof(bool), typeof(IconPicker), default);

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
        typeof(IList), typeof(IconPicker), default);

    /// <summary>
    /// TwoWay by default, so setting the selection here writes back to a bound source property
    /// without the binding having to ask for it.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
        typeof(object), typeof(IconPicker), null, BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText),
        typeof(string), typeof(IconPicker), default);

    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor),
        typeof(Color), typeof(IconPicker), default);

    public IconPicker()
    {
        // Creates the children declared in XAML, including InnerPicker, which ItemDisplayBinding
        // reads and writes directly.
        InitializeComponent();
    }

    public ImageSource IconSource
    {
        get => (ImageSource)GetValue(IconSourceProperty);
        set
        {
            SetValue(IconSourceProperty, value);
        }
    }

    public bool IsIconVisible
    {
        get => (bool)GetValue(IsIconVisibleProperty);
        set
        {
            SetValue(IsIconVisibleProperty, value);
        }
    }

    public IList ItemsSource
    {
        get => (IList)GetValue(ItemsSourceProperty);
        set
        {
            SetValue(ItemsSourceProperty, value);
        }
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set
        {
            SetValue(PlaceholderTextProperty, value);
        }
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set
        {
            SetValue(TextColorProperty, value);
        }
    }

    /// <summary>
    /// Has no bindable property of its own; get and set work on the inner picker's value, so
    /// nothing is stored on this control.
    /// </summary>
    public BindingBase ItemDisplayBinding
    {
        get => InnerPicker.ItemDisplayBinding;
        set => InnerPicker.ItemDisplayBinding = value;
    }
}
