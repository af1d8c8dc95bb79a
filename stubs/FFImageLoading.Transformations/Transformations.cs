// Stand-in for Xamarin.FFImageLoading.Transformations (not served by NuGet here): the shapes an
// image is drawn in, which only a renderer would apply.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }
    }

    public class CircleTransformation : ITransformation
    {
    }
}
