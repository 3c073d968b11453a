/*
 * Builds a black 640 by 480 frame with a white rectangle, finds the rectangle's four corners, and
 * works out where a 1.6 by 0.9 screen would sit centred in a 3.2-wide view. It then warps the
 * frame so that the found corners move onto the expected ones. Finally it prints each pair of
 * corners and samples two pixels of the warped image.
 */
using System;

using CalibrateLib;
using Emgu.CV;
using Emgu.CV.Structure;

namespace CalibrateExample
{
    public class Program
    {
        public static void Main()
        {
            // A 640 by 480 camera image: black, with a lit screen from (100, 60) to (500, 300).
            Image<Bgr, byte> image = new Image<Bgr, byte>(640, 480);
            for (int y = 60; y <= 300; y++)
            {
                for (int x = 100; x <= 500; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        image.Data[y, x, c] = 255;
                    }
                }
            }

            Calibrate calibrate = new Calibrate();
            // The area covers the whole frame, so all four corners are matched: (100, 60), (500,
            // 60), (100, 300) and (500, 300).
            float[,] found = calibrate.FindOriginalPoints(image, new int[] { 0, 0, image.Width - 1, image.Height - 1 });
            // The screen, 1.6 by 0.9, fills half of a 3.2 wide view.
            float[,] expected = calibrate.FindExpectedPoints(image.Width, image.Height, 3.2f, 1.6f, 0.9f);
            Image<Bgr, byte> result = calibrate.Transform(image, found, expected);

            string[] names = new string[] { "top-left", "top-right", "bottom-left", "bottom-right" };
            for (int i = 0; i < 4; i++)
            {
                Console.WriteLine("{0}: found ({1}, {2}), expected ({3}, {4})", names[i], found[i, 0], found[i, 1], expected[i, 0], expected[i, 1]);
            }
            // A 3.2-wide view over 640 pixels gives 200 pixels per unit, so the expected screen
            // spans x 160 to 480 and y 150 to 330; this pixel lies inside it and the next one lies
            // above it.
            Console.WriteLine("pixel inside (320, 240): {0}", result.Data[240, 320, 0]);
            Console.WriteLine("pixel outside (320, 100): {0}", result.Data[100, 320, 0]);
        }
    }
}
