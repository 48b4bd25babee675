/*
 * Computes a WPF Size's diagonal as the square root of width squared plus height squared; a 3 by 4
 * size gives 5.
 */
using System;
using System.Windows;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class SizeExtensions
    {
        public static double Diagonal(this Size instance)
        {
            return Math.Sqrt(Math.Pow(instance.Width, 2) + Math.Pow(instance.Height, 2));
        }
    }
}
