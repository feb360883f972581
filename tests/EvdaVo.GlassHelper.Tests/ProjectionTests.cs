/*
 * Checks Projection.ToScreen for a camera at the origin with a 90-degree field of view on a
 * 1000x500 viewport, where results are fractions of the width and height. With a 90-degree view,
 * half the width spans a sideways offset equal to the forward distance.
 */
using EvdaVo.GlassHelper.Core;
using Xunit;

namespace EvdaVo.GlassHelper.Tests;

public sealed class ProjectionTests
{
    private static readonly CameraView Camera = new(new Vector3D(0, 0, 0), new Vector3D(0, 0, 0), 90, 1, false);

    private static (double X, double Y)? Project(double x, double y, double z, CameraView? camera = null) =>
        Projection.ToScreen(new Vector3D(x, y, z), camera ?? Camera, 1000, 500);

    [Fact]
    public void ProjectsCentreRightAndUpperPoints()
    {
        Assert.Equal((0.5, 0.5), Project(100, 0, 0));
        // Worked case: 50 to the side at 100 forward is half of the half-width, so X = 0.5 + 0.5 ×
        // 0.5 = 0.75.
        Assert.Equal((0.75, 0.5), Project(100, 50, 0));
        // The focal length is 500 pixels, so 50 up at 100 forward moves 250 pixels, from the
        // centre row to the top edge.
        AssertNear((0.5, 0.0), Project(100, 0, 50));
        // Yawed 90 degrees, the camera looks along +Y.
        AssertNear((0.5, 0.5), Project(0, 100, 0, Camera with { Rotation = new Vector3D(0, 90, 0) }));
    }

    private static void AssertNear((double X, double Y) expected, (double X, double Y)? actual)
    {
        Assert.Equal(expected.X, actual!.Value.X, 9);
        Assert.Equal(expected.Y, actual.Value.Y, 9);
    }

    [Fact]
    public void LeavesOutPointsBehindTheCamera() => Assert.Null(Project(-100, 0, 0));

    [Fact]
    public void ConstrainedAspectRatioAddsSideBars()
    {
        var constrained = Camera with { ConstrainAspectRatio = true };
        Assert.Equal((0.5, 0.5), Project(100, 0, 0, constrained));
        // 0.625 matches a centred square view 500 pixels wide with 250-pixel bars on each side:
        // (250 + 250 + 125) / 1000.
        Assert.Equal((0.625, 0.5), Project(100, 50, 0, constrained));
    }

    [Fact]
    public void InvalidFieldOfViewThrows() =>
        Assert.Throws<InvalidDataException>(() => Project(100, 0, 0, Camera with { FieldOfView = 0 }));
}
