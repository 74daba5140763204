/*
 * Holds one order line's book data for display. The condition and edition enums are turned into
 * display text once, in the constructor, so every property stays read-only afterwards.
 */
using Misalio.Core.Models;
using Microsoft.Maui.Controls;

namespace Misalio.Pages2.Checkout
{
	internal class OrderDetailsItemViewModel
	{
		public string ImageUrl { get; }
		public string Title { get; }
		public string ISBN13 { get; }
		public string ISBN10 { get; }
		public int Quantity { get; }
		public string Condition { get; }
		public string Edition { get; }
		public double CostTotal { get; }
		public OrderDetailsItemViewModel(string imageUrl, string title, string isbn13, string isbn10, ConditionTypes condition, EditionTypes edition, int quantity, double costTotal)
		{
			ImageUrl = imageUrl;
			Title = title;
			ISBN13 = isbn13;
			ISBN10 = isbn10;
			Condition = GetDisplayText(condition);
			Edition = GetDisplayText(edition);
			Quantity = quantity;
			CostTotal = costTotal;
		}

		static string GetDisplayText(ConditionTypes type)
		{
			switch (type)
			{
				case ConditionTypes.LikeNew: return "Like New";
				case ConditionTypes.VeryGood: return "Very Good";
				case ConditionTypes.Good: return "Good";
				// Acceptable and any unrecognised condition value both display as "Acceptable".
				case ConditionTypes.Acceptable:
				default: return "Acceptable";
			}
		}
		static string GetDisplayText(EditionTypes edition)
		{
			switch (edition)
			{
				case EditionTypes.US: return "U.S.";
				case EditionTypes.International: return "International";
				case EditionTypes.Instructor: return "Instructor";
				// An unrecognised edition displays as an empty string instead of falling back to a
				// named edition.
				default: return "";
			}
		}
	}
}
