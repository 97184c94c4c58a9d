// Stand-in for the host program's data types (Aurora.Api.DataType): the size of an image.
namespace Aurora.Api.DataType
{
    public class ImageSize
    {
        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
