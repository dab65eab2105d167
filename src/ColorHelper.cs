/*
 * Keeps a fixed colour palette and a set of named colours, and converts colours between WPF media
 * colours, System.Drawing colours and OpenCvSharp scalars. GetColor maps any nullable index onto
 * the palette by wrapping it. GetDrawingColor and GetBrush both go through GetColor, so all three
 * give the same colour for the same index.
 */
using Accord;
using OpenCvSharp;
using System;
using System.Windows.Media;

namespace Talrodex.Core
{
    public static class ColorHelper
    {
        /// <summary>
        /// Palette of 13 colours indexed by GetColor; its length sets the wrap-around, so adding or
        /// removing entries changes which colour a given index gets.
        /// </summary>
        public static readonly Color[] Colors = new Color[]
{
            Color.FromRgb(255,0,0),//红色
            Color.FromRgb(0,112,168),//深蓝
            Color.FromRgb(199,232,250),//浅蓝
            Color.FromRgb(245,155,7),//橙色
            Color.FromRgb(158,2,101),//紫色
            Color.FromRgb(138,186,64),//草绿
            Color.FromRgb(8,99,100),//墨绿
            Color.FromRgb(238,50,4),//亮红色
            Color.FromRgb(239,132,101),//橘红色
            Color.FromRgb(252,214,151),//橘黄色
            Color.FromRgb(235,188,58),//金黄色
            Color.FromRgb(219,79,53),//棕红色
            Color.FromRgb(4,2,99) //深紫色
};
        public static Color PipelineColor = Color.FromArgb(255, 241, 168, 161);
        public static Color BoltHoleColor = Color.FromArgb(255, 50, 108, 255);
        public static Color SeamColor = Color.FromArgb(255, 182, 255, 148);
        public static Color GoodBrimStoneColor = Color.FromArgb(255, 0, 255, 000);
        public static Color BadBrimStoneColor = Color.FromArgb(255, 255, 000, 000);
        public static Color RoofPlateColor = Color.FromArgb(255, 98, 237, 228);
        public static Color StandColumnColor = Color.FromArgb(255, 00, 00, 255);

        public static Color DrawingColorToMediaColor(System.Drawing.Color drawingColor)
        {
            var mediaColor = Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
            return mediaColor;
        }

        public static System.Drawing.Color MediaColorToDrawingColor(Color mediaColor)
        {
            var drawingColor = System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
            return drawingColor;
        }
        /// <summary>
        /// Alpha is dropped; Scalar.FromRgb takes the channels in R, G, B order and stores them in
        /// OpenCV's B, G, R order.
        /// </summary>
        public static Scalar MediaColorToOpenCvSharpScalar(Color mediaColor)
        {
            var scalar = Scalar.FromRgb(mediaColor.R, mediaColor.G, mediaColor.B);
            return scalar;
        }

        /// <summary>
        /// Null gives the first entry; other indexes wrap by absolute value modulo the palette
        /// length, e.g. -15 gives 15 % 13 = 2, the light blue (199,232,250).
        /// </summary>
        public static Color GetColor(int? index)
        {
            if (index == null)
                return Colors[0];
            else
                return Colors[Math.Abs(index.Value) % Colors.Length];
        }

        public static System.Drawing.Color GetDrawingColor(int? index)
        {
            var mediaColor = GetColor(index);
            return MediaColorToDrawingColor(mediaColor);
        }

        public static System.Windows.Media.Brush GetBrush(int? index,double opacity=1.0)
        {
            var color = GetColor(index);
            return new SolidColorBrush(color) { Opacity = opacity };
        }
    }

}
