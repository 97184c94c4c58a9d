// Stand-in for the program's camera display extras (VisionCommon): lines of text each in its own
// colour, the image size of a FOV's camera, and a found result's image position.
using System.Collections.Generic;
using Aurora.Api.DataType;

namespace VisionCommon
{
    public class ColorText
    {
        public ColorText(eColor color, string text)
        {
            Color = color;
            Text = text;
        }

        public eColor Color { get; }
        public string Text { get; }
    }

    public static class CameraDisplayExtensions
    {
        /// <summary>Draws the texts one below the other from position, lineHeight pixels apart.</summary>
        public static void AddColorTextList(this ICameraDisplay display, ImagePoint position, List<ColorText> colorTexts, double lineHeight)
        {
            for (int i = 0; i < colorTexts.Count; i++)
            {
                display.AddTextList(colorTexts[i].Color, new ImagePoint(position.X, position.Y + i * lineHeight), new List<string> { colorTexts[i].Text });
            }
        }

        public static ImageSize GetImageSize(this CameraAgentBase cameraAgent) => new ImageSize(cameraAgent.Camera.ImageWidth, cameraAgent.Camera.ImageHeight);
    }
}

namespace VisionCommon
{
    public abstract partial class BaseResult
    {
        /// <summary>The align log's name for where the result lies in the image.</summary>
        public ImagePoint ImagePosition => Position;
    }
}
