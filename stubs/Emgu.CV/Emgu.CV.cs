// Stand-in for Emgu CV, which the NuGet registry here does not serve: only the members that
// CalibrateLib calls, handing the image work on to OpenCV through OpenCvSharp.
using System.Drawing;
using System.Linq;

namespace Emgu.CV
{
    public interface IInputArray
    {
        // The OpenCV matrix over this array's data.
        OpenCvSharp.Mat Native { get; }
    }

    public interface IOutputArray : IInputArray
    {
    }

    public class Mat : IInputArray
    {
        public Mat(OpenCvSharp.Mat native)
        {
            Native = native;
        }

        public OpenCvSharp.Mat Native { get; }
    }

    public class Image<TColor, TDepth> : IOutputArray, System.IDisposable
        where TColor : struct, Structure.IColor
        where TDepth : new()
    {
        public Image(int width, int height)
        {
            Data = new TDepth[height, width, default(TColor).Dimension];
            // The Mat reads and writes the pinned Data array itself; only byte depth is used.
            Native = OpenCvSharp.Mat.FromPixelData(height, width, OpenCvSharp.MatType.CV_8UC(default(TColor).Dimension), Data);
        }

        public TDepth[,,] Data { get; }
        public OpenCvSharp.Mat Native { get; }
        public int Width { get { return Data.GetLength(1); } }
        public int Height { get { return Data.GetLength(0); } }

        public Image<TColor, TDepth> CopyBlank()
        {
            return new Image<TColor, TDepth>(Width, Height);
        }

        // Only the conversion that CalibrateLib makes, Bgr to Gray, is handled.
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, Structure.IColor
            where TOtherDepth : new()
        {
            Image<TOtherColor, TOtherDepth> result = new Image<TOtherColor, TOtherDepth>(Width, Height);
            OpenCvSharp.Cv2.CvtColor(Native, result.Native, OpenCvSharp.ColorConversionCodes.BGR2GRAY);
            return result;
        }

        // Releases the OpenCV matrix and with it the pin on Data.
        public void Dispose()
        {
            Native.Dispose();
        }
    }

    public static class CvInvoke
    {
        public static double Threshold(IInputArray src, IOutputArray dst, double threshold, double maxValue, CvEnum.ThresholdType thresholdType)
        {
            return OpenCvSharp.Cv2.Threshold(src.Native, dst.Native, threshold, maxValue, (OpenCvSharp.ThresholdTypes)thresholdType);
        }

        public static Mat GetPerspectiveTransform(PointF[] src, PointF[] dest)
        {
            return new Mat(OpenCvSharp.Cv2.GetPerspectiveTransform(src.Select(p => new OpenCvSharp.Point2f(p.X, p.Y)), dest.Select(p => new OpenCvSharp.Point2f(p.X, p.Y))));
        }

        public static void WarpPerspective(IInputArray src, IOutputArray dst, IInputArray mapMatrix, Size dsize, CvEnum.Inter interpolationType, CvEnum.Warp warpType, CvEnum.BorderType borderMode, Structure.MCvScalar borderValue)
        {
            OpenCvSharp.Cv2.WarpPerspective(src.Native, dst.Native, mapMatrix.Native, new OpenCvSharp.Size(dsize.Width, dsize.Height),
                (OpenCvSharp.InterpolationFlags)((int)interpolationType | (int)warpType), (OpenCvSharp.BorderTypes)borderMode,
                new OpenCvSharp.Scalar(borderValue.V0, borderValue.V1, borderValue.V2, borderValue.V3));
        }
    }
}

namespace Emgu.CV.Structure
{
    public interface IColor
    {
        int Dimension { get; }
    }

    public struct Gray : IColor
    {
        public int Dimension { get { return 1; } }
    }

    public struct Bgr : IColor
    {
        public Bgr(Color color)
        {
            MCvScalar = new MCvScalar(color.B, color.G, color.R);
        }

        public int Dimension { get { return 3; } }
        public MCvScalar MCvScalar { get; }
    }

    public struct MCvScalar
    {
        public double V0, V1, V2, V3;

        public MCvScalar(double v0, double v1, double v2, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }
    }
}

namespace Emgu.CV.CvEnum
{
    // Values are OpenCV's own, so they pass straight through.
    public enum ThresholdType { Binary = 0 }
    public enum Inter { Linear = 1 }
    public enum Warp { Default = 0 }
    public enum BorderType { Constant = 0 }
}
