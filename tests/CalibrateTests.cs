/*
 * Checks the calibration steps on a small synthetic frame: corner finding over the full frame and
 * over restricted areas, centring of the expected screen, and the perspective warp built from the
 * two point sets. Each call to Screen builds a new image.
 */
using CalibrateLib;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

namespace CalibrateLib.Tests
{
    public class CalibrateTests
    {
        // A 100 by 80 black image with a white rectangle from (20, 10) to (70, 50).
        private static Image<Bgr, byte> Screen()
        {
            Image<Bgr, byte> image = new Image<Bgr, byte>(100, 80);
            for (int y = 10; y <= 50; y++)
            {
                for (int x = 20; x <= 70; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        image.Data[y, x, c] = 255;
                    }
                }
            }
            return image;
        }

        [Fact]
        public void FindOriginalPointsFindsTheRectanglesCorners()
        {
            float[,] points = new Calibrate().FindOriginalPoints(Screen(), new int[] { 0, 0, 99, 79 });
            // Corners come back as (x, y) rows in the order top-left, top-right, bottom-left,
            // bottom-right, at the rectangle's outermost lit pixels.
            Assert.Equal(new float[,] { { 20, 10 }, { 70, 10 }, { 20, 50 }, { 70, 50 } }, points);
        }

        [Fact]
        public void FindOriginalPointsScansOnlyInsideAreaAndLeavesUnmatchedCornersAtZero()
        {
            // Rows 10 (the area's top edge) and 50 (below it) are not scanned.
            float[,] points = new Calibrate().FindOriginalPoints(Screen(), new int[] { 0, 10, 99, 45 });
            Assert.Equal(new float[,] { { 0, 0 }, { 0, 0 }, { 0, 0 }, { 0, 0 } }, points);
            points = new Calibrate().FindOriginalPoints(Screen(), new int[] { 0, 9, 99, 45 });
            Assert.Equal(new float[,] { { 20, 10 }, { 70, 10 }, { 0, 0 }, { 0, 0 } }, points);
        }

        [Fact]
        public void FindExpectedPointsCentresTheScreen()
        {
            float[,] points = new Calibrate().FindExpectedPoints(1000, 600, 2, 1, 0.5f);
            // A view 2 units wide over 1000 pixels gives 500 pixels per unit, so the 1 by 0.5
            // screen is 500 by 250 pixels, centred at x 250 to 750 and y 175 to 425.
            Assert.Equal(new float[,] { { 250, 175 }, { 750, 175 }, { 250, 425 }, { 750, 425 } }, points);
        }

        [Fact]
        public void TransformMovesTheCornersAndKeepsTheFirstMatrix()
        {
            Calibrate calibrate = new Calibrate();
            float[,] original = calibrate.FindOriginalPoints(Screen(), new int[] { 0, 0, 99, 79 });
            // The rectangle lands on x 25 to 75, y 27.5 to 52.5.
            float[,] expected = calibrate.FindExpectedPoints(100, 80, 2, 1, 0.5f);
            Image<Bgr, byte> result = calibrate.Transform(Screen(), original, expected);
            Assert.Equal(100, result.Width);
            // Data is indexed [y, x, channel]. (50, 40) falls inside the moved rectangle, (50, 20)
            // lies above it and (80, 40) lies to its right.
            Assert.Equal(255, result.Data[40, 50, 0]);
            Assert.Equal(0, result.Data[20, 50, 0]);
            Assert.Equal(0, result.Data[40, 80, 0]);

            // Swapping the point sets leaves the output unchanged, which shows that the instance
            // keeps using the matrix from its first Transform call.
            Image<Bgr, byte> again = calibrate.Transform(Screen(), expected, original);
            Assert.Equal(result.Data, again.Data);
        }
    }
}
