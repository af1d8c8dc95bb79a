/*
 * Frame subclass adding two two-way bindable properties: InnerBackground, defaulting to
 * default(Color), and BorderWidth, defaulting to 2. It also adds a plain Corners setting. The
 * constructor clears the Frame's own background, shadow and padding. Corners is not bindable, so
 * changing it raises no property-change notification.
 */
using Xamarin.Forms;

namespace LanviVio.Code
{
    public class MyFrame : Frame
    {
        public static readonly BindableProperty InnerBackgroundProperty = BindableProperty.Create(
            "InnerBackground", typeof(Color), typeof(MyFrame),
            default(Color), BindingMode.TwoWay);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
            "BorderWidth", typeof(float), typeof(MyFrame),
            2.0f, BindingMode.TwoWay);
        public Color InnerBackground
        {
            get { return (Color)GetValue(InnerBackgroundProperty); }
            set { SetValue(InnerBackgroundProperty, value); }
        }

        public float BorderWidth
        {
            get { return (float)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public RoundedCorners Corners { get; set; }
        public MyFrame()
        {
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            Padding = new Thickness(0, 0, 0, 0);
        }
    }
}
