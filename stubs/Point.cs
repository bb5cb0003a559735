// Stand-in for Silverlight's System.Windows.Point, which the phone gave and .NET here does not.
namespace System.Windows
{
    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }
    }
}
