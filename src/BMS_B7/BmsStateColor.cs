/*
 * Named colours for each channel state, kept as public static fields that ChannelPanel reads when
 * painting its text boxes.
 */
using System.Drawing;

namespace BMS_B7
{
	internal static class BmsStateColor
	{
		public static Color Empty = Color.DimGray;
		public static Color Default = Color.LightSteelBlue;
		public static Color Charge = Color.FromArgb(230, 0, 0);
		public static Color Discharge = Color.Orange;
		public static Color Complete = Color.LawnGreen;
	}
}
