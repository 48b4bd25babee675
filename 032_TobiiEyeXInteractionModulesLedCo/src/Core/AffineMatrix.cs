using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// A 2D affine transform of the drawing plane: x' = x*M11 + y*M21 + OffsetX,
    /// y' = x*M12 + y*M22 + OffsetY. Scale, shear, rotate and translate are appended, so they apply
    /// after what the matrix already does.
    /// </summary>
    public struct AffineMatrix
    {
        public static AffineMatrix Identity => new AffineMatrix { M11 = 1f, M22 = 1f };

        public float M11, M12, M21, M22, OffsetX, OffsetY;

        public bool IsIdentity => M11 == 1f && M12 == 0f && M21 == 0f && M22 == 1f && OffsetX == 0f && OffsetY == 0f;

        private float Determinant => M11 * M22 - M12 * M21;

        public bool HasInverse => Math.Abs(Determinant) > float.Epsilon;

        public void SetIdentity()
        {
            this = Identity;
        }

        public void Translate(float dx, float dy)
        {
            OffsetX += dx;
            OffsetY += dy;
        }

        public void ScaleAt(float sx, float sy, float centerX, float centerY)
        {
            Append(new AffineMatrix { M11 = sx, M22 = sy, OffsetX = centerX - sx * centerX, OffsetY = centerY - sy * centerY });
        }

        /// <summary>
        /// Shear factors about the centre: x moves by shearX times its y offset from the centre,
        /// and y by shearY times its x offset.
        /// </summary>
        public void ShearAt(float shearX, float shearY, float centerX, float centerY)
        {
            Append(new AffineMatrix { M11 = 1f, M12 = shearY, M21 = shearX, M22 = 1f, OffsetX = -shearX * centerY, OffsetY = -shearY * centerX });
        }

        public void RotateAt(float angleDegrees, float centerX, float centerY)
        {
            var radians = angleDegrees * Math.PI / 180.0;
            var cos = (float)Math.Cos(radians);
            var sin = (float)Math.Sin(radians);
            Append(new AffineMatrix
            {
                M11 = cos, M12 = sin, M21 = -sin, M22 = cos,
                OffsetX = centerX - centerX * cos + centerY * sin,
                OffsetY = centerY - centerX * sin - centerY * cos
            });
        }

        /// <summary>
        /// Throws when the matrix has no inverse.
        /// </summary>
        public void Invert()
        {
            var det = Determinant;
            if (!HasInverse)
            {
                throw new InvalidOperationException("The transform is not invertible.");
            }

            this = new AffineMatrix
            {
                M11 = M22 / det,
                M12 = -M12 / det,
                M21 = -M21 / det,
                M22 = M11 / det,
                OffsetX = (M21 * OffsetY - M22 * OffsetX) / det,
                OffsetY = (M12 * OffsetX - M11 * OffsetY) / det
            };
        }

        public void TransformPoint(ref Vector2 point)
        {
            point = new Vector2(point.X * M11 + point.Y * M21 + OffsetX, point.X * M12 + point.Y * M22 + OffsetY);
        }

        public void TransformPoint(ref float x, ref float y)
        {
            var point = new Vector2(x, y);
            TransformPoint(ref point);
            x = point.X;
            y = point.Y;
        }

        public void TransformPoints(Vector2[] points)
        {
            for (var i = 0; i < points.Length; i++)
            {
                TransformPoint(ref points[i]);
            }
        }

        /// <summary>
        /// A vector is a direction, so the offset does not apply.
        /// </summary>
        public void TransformVector(ref Vector2 vector)
        {
            vector = new Vector2(vector.X * M11 + vector.Y * M21, vector.X * M12 + vector.Y * M22);
        }

        public void TransformVectors(Vector2[] vectors)
        {
            for (var i = 0; i < vectors.Length; i++)
            {
                TransformVector(ref vectors[i]);
            }
        }

        private void Append(AffineMatrix m)
        {
            this = new AffineMatrix
            {
                M11 = M11 * m.M11 + M12 * m.M21,
                M12 = M11 * m.M12 + M12 * m.M22,
                M21 = M21 * m.M11 + M22 * m.M21,
                M22 = M21 * m.M12 + M22 * m.M22,
                OffsetX = OffsetX * m.M11 + OffsetY * m.M21 + m.OffsetX,
                OffsetY = OffsetX * m.M12 + OffsetY * m.M22 + m.OffsetY
            };
        }
    }
}
