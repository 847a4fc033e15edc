/*
 * Converts a Padding to a WPF Thickness, scaling each side by n and by a horizontal or vertical
 * unit factor.
 */
using System.Windows;
using Selvania.Model;

namespace Selvania.Common.Extension
{
	public static class PaddingEx
	{
		public static Thickness ToThickness(this Padding padding, double n = 1)
		{
			return new Thickness(padding.Left * n * UnitConverter.pt_x, padding.Top * n * UnitConverter.pt_y, padding.Right * n * UnitConverter.pt_x, padding.Bottom * n * UnitConverter.pt_y);
		}
	}
}
