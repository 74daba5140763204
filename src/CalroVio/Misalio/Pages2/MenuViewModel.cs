/*
 * Picks font size 7 instead of 9 once count reaches 100.
 */
using Misalio.Core.Interfaces;
using Misalio.Core.Models;

namespace Misalio.Pages2
{
	internal class MenuViewModel
	{
		public static int GetFontSize(int count)
		{
			if (count < 100)
				return 9;
			return 7;
		}
	}
}
