/*
 * Base for moving the stage so that an image point ends up at the centre. Subclasses convert an
 * image point to motion coordinates for a camera and perform the move, and the concrete overload
 * chains those two steps.
 */
using VisionCommon;

namespace VisionUI.Camera
{
    public abstract class DisplayMover
    {
        abstract public MotionPoint ConvertToMotionCameraView(ImagePoint imagePoint, CameraBase cameraBase);
        abstract public bool MoveToCenterXY(MotionPoint motionPoint);
        public bool MoveToCenterXY(ImagePoint imagePoint, CameraBase cameraDev)
        {
            return MoveToCenterXY(ConvertToMotionCameraView(imagePoint, cameraDev));
        }
    }
}
