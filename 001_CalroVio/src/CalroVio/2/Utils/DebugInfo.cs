using Misalio.Core.Interfaces;
using Misalio.Core.Interfaces.Repositories;
using Misalio.Core.Models;
using Misalio.Core.Models.Miscellaneous;
using CalroVio.UIElements;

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
