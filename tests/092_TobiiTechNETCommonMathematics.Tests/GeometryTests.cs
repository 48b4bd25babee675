using System;
using Xunit;

namespace Tobii.Tech.NETCommon.Mathematics.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void RectangleEdgesBelongToTheRectangle()
        {
            var screen = new Rectangle(0, 0, 1920, 1080);

            Assert.True(screen.Contains(new Vector2(1920, 1080)));
            Assert.False(screen.Contains(new Vector2(1920.5, 500)));
            Assert.True(screen.IntersectsWith(new Rectangle(1920, 0, 1280, 1024)));
            Assert.False(screen.IntersectsWith(new Rectangle(1921, 0, 1280, 1024)));
            Assert.True(screen.Contains(new Rectangle(0, 0, 1920, 1080)));
        }

        [Fact]
        public void EmptyRectangleHoldsNothingAndUnionStartsFromTheOther()
        {
            var empty = new Rectangle();
            Assert.True(empty.IsEmpty);
            Assert.False(empty.Contains(Vector2.Zero));
            Assert.False(empty.IntersectsWith(new Rectangle(-10, -10, 20, 20)));

            var desktop = new Rectangle();
            desktop.Union(new Rectangle(0, 0, 1920, 1080));
            desktop.Union(new Rectangle(1920, 100, 1280, 1024));
            Assert.Equal(new Rectangle(0, 0, 3200, 1124), desktop);

            var overlap = new Rectangle(0, 0, 100, 100);
            overlap.Intersection(new Rectangle(50, 60, 100, 100));
            Assert.Equal(new Rectangle(50, 60, 50, 40), overlap);
            overlap.Intersection(new Rectangle(500, 500, 10, 10));
            Assert.Equal(0, overlap.Area);
        }

        [Fact]
        public void NormalizeGivesUnitLengthAndNaNForTheZeroVector()
        {
            var direction = new Vector2(3, -4);
            direction.Normalize();
            Assert.Equal(0.6, direction.X, 12);
            Assert.Equal(-0.8, direction.Y, 12);

            var zero = Vector2.Zero;
            zero.Normalize();
            Assert.True(double.IsNaN(zero.X) && double.IsNaN(zero.Y));
        }

        [Fact]
        public void AnglesBetweenVectorsAreUnsignedRadians()
        {
            Assert.Equal(Math.PI / 4, Vector3.AngleBetween(new Vector3(1, 1, 0), Vector3.UnitY), 12);
            Assert.Equal(Math.PI / 4, Vector3.AngleBetween(new Vector3(-1, 1, 0), Vector3.UnitY), 12);
            Assert.Equal(Math.PI, Vector3.AngleBetween(new Vector3(0, -1e-9, 0), Vector3.UnitY), 12);
            Assert.Equal(Math.PI / 2, new Vector2(0, 1).Angle(), 12);
        }

        [Fact]
        public void MatricesComposeAndTransformPoints()
        {
            // Row vectors: translate by (1, 2, 3), then scale X by 2, read back through the columns.
            var translation = Matrix.Identity;
            translation.Row4 = new Vector4(new Vector3(1, 2, 3), 1);
            var scale = Matrix.Identity;
            scale.M11 = 2;
            var transform = translation * scale;
            var point = new Vector4(new Vector3(1, 0, 0), 1);
            Assert.Equal(4, Vector4.Dot(transform.Column1, point));
            Assert.Equal(2, Vector4.Dot(transform.Column2, point));
            Assert.Equal(3, Vector4.Dot(transform.Column3, point));

            // Column vectors: a yaw of 90 degrees turns +Z into +X, a pitch of 90 degrees turns +Z
            // into -Y; the product may be written over its own input.
            var yaw = Matrix.Identity;
            yaw.M11 = 0; yaw.M13 = 1; yaw.M31 = -1; yaw.M33 = 0;
            var pitch = Matrix.Identity;
            pitch.M22 = 0; pitch.M23 = -1; pitch.M32 = 1; pitch.M33 = 0;
            var unitZ = Vector3.UnitZ;
            Vector3.TransformRhs(ref unitZ, ref yaw, out var turned);
            Assert.Equal(new Vector3(1, 0, 0), turned);

            var pose = pitch;
            Matrix.Multiply(ref pose, ref yaw, out pose);
            Vector3.TransformRhs(ref unitZ, ref pose, out turned);
            Assert.Equal(new Vector3(1, 0, 0), turned);
            Matrix.Multiply(ref yaw, ref pitch, out pose);
            Vector3.TransformRhs(ref unitZ, ref pose, out turned);
            Assert.Equal(new Vector3(0, -1, 0), turned);
        }

        [Fact]
        public void SolvedSplineMeetsItsConditions()
        {
            // f(t) = c0 + c1 t + c2 t^2 on [0, 1) and g(t) = d0 + d1 t on [1, ...), t measured from
            // each knot: f(0) = 1, f'(0) = 0, f(1) = 0.5, g(0) = f(1), g'(0) = f'(1).
            var c = GaussianEliminationSolver.Solve(new[]
            {
                new[] { 1.0, 0, 0, 0, 0, 1 },
                new[] { 0.0, 1, 0, 0, 0, 0 },
                new[] { 1.0, 1, 1, 0, 0, 0.5 },
                new[] { 1.0, 1, 1, -1, 0, 0 },
                new[] { 0.0, 1, 2, 0, -1, 0 },
            });
            var spline = new SplineFunction(new[] { 0.0, 1.0 }, new[] { new[] { c[0], c[1], c[2] }, new[] { c[3], c[4] } });

            Assert.Equal(1.0, spline.GetValue(0), 12);
            Assert.Equal(0.875, spline.GetValue(0.5), 12);
            Assert.Equal(0.5, spline.GetValue(1), 12);
            Assert.Equal(-0.5, spline.GetValue(2), 12);
        }
    }
}
