/*
 * Names the analog controls for moving objects, turning the camera and walking.
 */
namespace EmuVR.InputManager
{
    public enum Analog
    {
        ApproximateObject,
        RotateObjectMouse,
        RotateObjectController,
        RotateCameraMouse,
        RotateCameraVR,
        RotateCameraController,
        Walk
    }
}
