using System;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Tobii.EyeX.Common.Extensions
{
    public static class ValueExtensions
    {
        public static bool IsWhitespace(this string self)
        {
            return string.IsNullOrWhiteSpace(self);
        }

        /// <summary>
        /// The string's UTF-8 bytes as a stream positioned at its start.
        /// </summary>
        public static Stream ToStream(this string self)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(self));
        }

        public static bool IsEof(this Stream self)
        {
            return self.Position >= self.Length;
        }

        public static double IfZero(this double self, double replacement)
        {
            return self == 0 ? replacement : self;
        }

        public static double MicrosecondsToMilliseconds(this long self)
        {
            return self / 1000.0;
        }

        /// <summary>
        /// Whether more than the given time has passed since this UTC time.
        /// </summary>
        public static bool IsUtcOlderThanMs(this DateTime self, double milliseconds)
        {
            return (DateTime.UtcNow - self).TotalMilliseconds > milliseconds;
        }

        public static bool IsUtcOlderThanS(this DateTime self, double seconds)
        {
            return self.IsUtcOlderThanMs(seconds * 1000);
        }

        public static Point Center(this Rect self)
        {
            return new Point(self.X + self.Width / 2, self.Y + self.Height / 2);
        }

        public static Point NewWithOffset(this Point self, double offsetX, double offsetY)
        {
            return new Point(self.X + offsetX, self.Y + offsetY);
        }

        /// <summary>
        /// The field or property that the lambda reads.
        /// </summary>
        public static MemberInfo GetMemberInfo<T, TResult>(this Expression<Func<T, TResult>> self)
        {
            var body = self.Body is UnaryExpression unary ? unary.Operand : self.Body;
            return ((MemberExpression)body).Member;
        }
    }
}
