/*
 * Picks a battery icon from Images by splitting 0..100 into equal bands, one per image, in list
 * order. A value that is not a double, or an empty list, gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Evbevan.Converters;

[ContentProperty(nameof(Images))]
public class BatteryLevelToIconConverter : IValueConverter
{
	public List<ImageSource> Images { get; } = new List<ImageSource>();

	public virtual object Convert(object pValue, Type pTargetType, object pParameter, CultureInfo pCulture)
	{
		if (pValue is double d && Images.Count > 0)
		{
			var intervalCount = Images.Count;
			// With four images each band is 25 wide. A value of 30 falls in band 1 because 30 <
			// 50, and a negative value gets Images[0]. A value of 100 or more matches no band and
			// gets the last image.
			var intervalLength = 100d / intervalCount;
			for (int i = 0; i < intervalCount; i++)
			{
				if (d < (i + 1) * intervalLength)
				{
					return Images[i];
				}
			}
			return Images[Images.Count - 1];
		}
		return null;
	}

	public virtual object ConvertBack(object pValue, Type pTargetType, object pParameter, CultureInfo pCulture)
	{
		throw new NotSupportedException();
	}
}
