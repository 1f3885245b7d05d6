// Stand-in for Xamarin.Forms.PancakeView (a rounded, gradient-filled container drawn by a platform
// renderer): a ContentView with the bindable properties the app's XAML sets. Nothing is drawn.
namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// A container with rounded corners, an optional shadow and a linear background gradient.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));

        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(PancakeView), false);

        public static readonly BindableProperty BackgroundGradientStartColorProperty =
            BindableProperty.Create(nameof(BackgroundGradientStartColor), typeof(Color), typeof(PancakeView), Color.Default);

        public static readonly BindableProperty BackgroundGradientEndColorProperty =
            BindableProperty.Create(nameof(BackgroundGradientEndColor), typeof(Color), typeof(PancakeView), Color.Default);

        public static readonly BindableProperty BackgroundGradientAngleProperty =
            BindableProperty.Create(nameof(BackgroundGradientAngle), typeof(int), typeof(PancakeView), 0);

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public Color BackgroundGradientStartColor
        {
            get => (Color)GetValue(BackgroundGradientStartColorProperty);
            set => SetValue(BackgroundGradientStartColorProperty, value);
        }

        public Color BackgroundGradientEndColor
        {
            get => (Color)GetValue(BackgroundGradientEndColorProperty);
            set => SetValue(BackgroundGradientEndColorProperty, value);
        }

        public int BackgroundGradientAngle
        {
            get => (int)GetValue(BackgroundGradientAngleProperty);
            set => SetValue(BackgroundGradientAngleProperty, value);
        }
    }
}
