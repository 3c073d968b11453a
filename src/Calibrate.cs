/*
 * Straightens an image by mapping four corners found in it onto a rectangle centred in the frame.
 * FindOriginalPoints thresholds the image and scans a given area for corner patterns.
 * FindExpectedPoints works out where those corners should lie. Transform builds a perspective
 * matrix from the two point sets and warps the image with it. The matrix is computed on the first
 * Transform call and reused afterwards, so later point arguments have no effect on it.
 */
using System;
using System.Text;

using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;

namespace CalibrateLib
{
    public class Calibrate
    {
        /// <summary>
        /// Set once m is filled and never reset, so m stays fixed for the life of the instance.
        /// </summary>
        private bool getM = false;
        private Mat m;
        public float[,] FindOriginalPoints(Image<Bgr, byte> image, int[] area)
        {
            // Both images hold native buffers, so they are released when the method returns.
            using Image<Gray, byte> grayImg = image.Convert<Gray, byte>();
            using Image<Gray, byte> threImg = grayImg.CopyBlank();
            // Pixels above 128 become 255 and all others 0, so the neighbour tests below only need
            // to compare against those two values.
            CvInvoke.Threshold(grayImg, threImg, 128, 255, Emgu.CV.CvEnum.ThresholdType.Binary);

            // A corner with no matching pixel is returned as (0, 0).
            float[] leftUpPoint = new float[] { 0, 0 };
            float[] leftDownPoint = new float[] { 0, 0 };
            float[] rightUpPoint = new float[] { 0, 0 };
            float[] rightLowPoint = new float[] { 0, 0 };

            // area is read as {left, top, right, bottom}; neighbour reads stay within those
            // bounds, which must lie inside the image. A later match overwrites an earlier one, so
            // the last match in row-major order wins.
            for (int y = area[1] + 1; y < area[3]; y++)
            {
                for(int x = area[0] + 1; x < area[2]; x++)
                {
                    // Right, below and lower-right neighbours are white and the other five are
                    // black, so this is the top-left corner of a white region.
                    if (threImg.Data[y, x - 1, 0] == 0 && threImg.Data[y, x + 1, 0] == 255 && threImg.Data[y - 1, x, 0] == 0 && threImg.Data[y + 1, x, 0] == 255 && threImg.Data[y - 1, x - 1, 0] == 0 && threImg.Data[y - 1, x + 1, 0] == 0 && threImg.Data[y + 1, x - 1, 0] == 0 && threImg.Data[y + 1, x + 1, 0] == 255)
                    {
                        leftUpPoint = new float[] { x, y };
                        continue;
                    }

                    // Left, below and lower-left neighbours are white: a top-right corner.
                    if (threImg.Data[y, x - 1, 0] == 255 && threImg.Data[y, x + 1, 0] == 0 && threImg.Data[y - 1, x, 0] == 0 && threImg.Data[y + 1, x, 0] == 255 && threImg.Data[y - 1, x - 1, 0] == 0 && threImg.Data[y - 1, x + 1, 0] == 0 && threImg.Data[y + 1, x - 1, 0] == 255 && threImg.Data[y + 1, x + 1, 0] == 0)
                    {
                        rightUpPoint = new float[] { x, y };
                        continue;
                    }

                    // Right, above and upper-right neighbours are white: a bottom-left corner.
                    if (threImg.Data[y, x - 1, 0] == 0 && threImg.Data[y, x + 1, 0] == 255 && threImg.Data[y - 1, x, 0] == 255 && threImg.Data[y + 1, x, 0] == 0 && threImg.Data[y - 1, x - 1, 0] == 0 && threImg.Data[y - 1, x + 1, 0] == 255 && threImg.Data[y + 1, x - 1, 0] == 0 && threImg.Data[y + 1, x + 1, 0] == 0)
                    {
                        leftDownPoint = new float[] { x, y };
                        continue;
                    }

                    // Left, above and upper-left neighbours are white: a bottom-right corner.
                    if (threImg.Data[y, x - 1, 0] == 255 && threImg.Data[y, x + 1, 0] == 0 && threImg.Data[y - 1, x, 0] == 255 && threImg.Data[y + 1, x, 0] == 0 && threImg.Data[y - 1, x - 1, 0] == 255 && threImg.Data[y - 1, x + 1, 0] == 0 && threImg.Data[y + 1, x - 1, 0] == 0 && threImg.Data[y + 1, x + 1, 0] == 0)
                    {
                        rightLowPoint = new float[] { x, y };
                        continue;
                    }
                }
            }
            // Rows are top-left, top-right, bottom-left and bottom-right, the same order
            // FindExpectedPoints uses.
            return new float[,] { { leftUpPoint[0], leftUpPoint[1] }, { rightUpPoint[0], rightUpPoint[1] }, { leftDownPoint[0], leftDownPoint[1] }, { rightLowPoint[0], rightLowPoint[1] } };
        }

        public float[,] FindExpectedPoints(int imageWidth, int imageHeight, float total_width, float screen_width, float screen_height)
        {
            // Example: with imageWidth 1000, total_width 2, screen_width 1 and screen_height 0.5,
            // Re_Width is 500 and Re_Height is 250.
            float Re_Width = imageWidth * screen_width / total_width;
            float Re_Height = Re_Width * screen_height / screen_width;

            // Continuing the example with imageHeight 600: left 250, right 750, top 175, bottom
            // 425.
            float expectedLeftX = (imageWidth - Re_Width) / 2;
            float expectedRightX = expectedLeftX + Re_Width;
            float expectedUpY = (imageHeight - Re_Height) / 2;
            float expectedLowY = expectedUpY + Re_Height;

            return new float[,] { { expectedLeftX, expectedUpY }, { expectedRightX, expectedUpY }, { expectedLeftX, expectedLowY }, { expectedRightX, expectedLowY } };
        }

        public Image<Bgr, byte> Transform(Image<Bgr, byte> image, float[,] original_points, float[,] expected_points)
        {

            Image<Bgr, Byte> imageResult = new Image<Bgr, Byte>(image.Width, image.Height);
            PointF[] op = new PointF[] {new PointF(original_points[0,0], original_points[0,1]),
                new PointF(original_points[1,0], original_points[1,1]),
                new PointF(original_points[2,0], original_points[2,1]),
                new PointF(original_points[3,0], original_points[3,1]) };
            PointF[] ep = new PointF[] {new PointF(expected_points[0,0], expected_points[0,1]),
                new PointF(expected_points[1,0], expected_points[1,1]),
                new PointF(expected_points[2,0], expected_points[2,1]),
                new PointF(expected_points[3,0], expected_points[3,1]) };

            if (!getM)
            {
                m = CvInvoke.GetPerspectiveTransform(op, ep);
                getM = true;
            }
            // The output is the input's size, and pixels with no source are filled black.
            CvInvoke.WarpPerspective(image, imageResult, m,
                new System.Drawing.Size(image.Width, image.Height), Emgu.CV.CvEnum.Inter.Linear, Emgu.CV.CvEnum.Warp.Default, Emgu.CV.CvEnum.BorderType.Constant, new Bgr(System.Drawing.Color.Black).MCvScalar);

            return imageResult;
        }
    }
}
