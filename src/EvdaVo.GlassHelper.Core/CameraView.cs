/*
 * Projects a world point to screen coordinates as fractions of the window, from one camera
 * snapshot. Points behind or almost on the camera plane give null; unusable window or camera data
 * throws instead.
 */
using System.IO;

namespace EvdaVo.GlassHelper.Core;

public sealed record CameraView(Vector3D Location, Vector3D Rotation, double FieldOfView, double AspectRatio, bool ConstrainAspectRatio, double OffsetX = 0, double OffsetY = 0);

public static class Projection
{
    public static (double X, double Y)? ToScreen(Vector3D position, CameraView camera, int width, int height)
    {
        if (width <= 0 || height <= 0 || !position.IsFinite || !camera.Location.IsFinite || !camera.Rotation.IsFinite || !double.IsFinite(camera.FieldOfView) || camera.FieldOfView is <= 1 or >= 179) throw new InvalidDataException("The current camera projection is unavailable.");
        var drawableWidth = (double)width;
        var drawableHeight = (double)height;
        var offsetX = 0.0;
        var offsetY = 0.0;
        if (camera.ConstrainAspectRatio)
        {
            if (!double.IsFinite(camera.AspectRatio) || camera.AspectRatio is < 0.1 or > 10) throw new InvalidDataException("The camera aspect ratio is invalid.");
            // A window wider than the camera ratio gets side bars, else top and bottom bars:
            // 1920x1080 with ratio 1.5 gives a 1620-wide image offset 150.
            if ((double)width / height > camera.AspectRatio)
            {
                drawableWidth = height * camera.AspectRatio;
                offsetX = (width - drawableWidth) / 2;
            }
            else
            {
                drawableHeight = width / camera.AspectRatio;
                offsetY = (height - drawableHeight) / 2;
            }
        }
        var rotation = Rotation3D.FromEuler(camera.Rotation);
        var relative = position - camera.Location;
        var depth = relative.Dot(rotation.Forward);
        if (depth <= .01) return null;
        // Half the view width at this depth, with the angle in degrees: 90 at depth 100 gives 100.
        var halfView = Math.Tan(camera.FieldOfView * Math.PI / 360) * depth;
        var screenX = (offsetX + drawableWidth * (.5 + (relative.Dot(rotation.Right) / halfView - camera.OffsetX) / 2)) / width;
        // Vertical scale uses the drawable width, so both axes share one pixel scale set by the
        // horizontal field of view.
        var screenY = (offsetY + drawableHeight / 2.0 - drawableWidth * relative.Dot(rotation.Up) / (2 * halfView) + drawableHeight * camera.OffsetY / 2) / height;
        return double.IsFinite(screenX) && double.IsFinite(screenY) ? (screenX, screenY) : null;
    }
}
