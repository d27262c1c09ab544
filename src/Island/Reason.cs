/*
 * Groups the refusal reasons for camp actions into closed sets of singleton objects, one sealed
 * class per action, and turns each reason into the Japanese text shown to the player. A caller
 * gets a reason back from a check, compares it with the static members using ==, and passes it to
 * the ToDisplayString overload for its class. Every overload gives an empty string for None.
 */
namespace Island
{
	/// <summary>
	/// Why an action on the camp was refused. Each nested class is a type-safe enum: its static
	/// members are the only named values (compare with ==); a reason made with a detail text
	/// carries it for bug reports.
	/// </summary>
	public static class Reason
	{
		/// <summary>
		/// Base of every reason class. No operator is overloaded, so == is reference equality and
		/// two reasons match only when they are the same object.
		/// </summary>
		public abstract class Value
		{
			public readonly string Name;
			public readonly string Detail;

			protected Value(string name, string detail)
			{
				Name = name;
				Detail = detail;
			}

			public override string ToString()
			{
				// For example, a NoSpace reason made with the detail "slot 3" prints "NoSpace:
				// slot 3"; the shared static members print just their name.
				return Detail == null ? Name : Name + ": " + Detail;
			}
		}

		public sealed class CanNotAddContent : Value
		{
			public static readonly CanNotAddContent None = new CanNotAddContent("None", null);
			public static readonly CanNotAddContent NoSpace = new CanNotAddContent("NoSpace", null);
			public static readonly CanNotAddContent CostOver = new CanNotAddContent("CostOver", null);
			public static readonly CanNotAddContent MaxPlacementCountOver = new CanNotAddContent("MaxPlacementCountOver", null);

			/// <summary>
			/// Only this class can make the named values. The public detail constructor below makes
			/// a new object whose Name is "NoSpace", yet by reference it is not equal to NoSpace,
			/// so a test of reason == NoSpace does not match it.
			/// </summary>
			CanNotAddContent(string name, string detail) : base(name, detail) { }

			/// <summary>
			/// A placement that failed while loading the map, described for a bug report.
			/// </summary>
			public CanNotAddContent(string detail) : base("NoSpace", detail) { }
		}

		public sealed class CanNotStore : Value
		{
			public static readonly CanNotStore None = new CanNotStore("None");
			public static readonly CanNotStore IDZero = new CanNotStore("IDZero");
			public static readonly CanNotStore NotStorable = new CanNotStore("NotStorable");
			public static readonly CanNotStore InvalidState = new CanNotStore("InvalidState");
			public static readonly CanNotStore CombineRunning = new CanNotStore("CombineRunning");

			/// <summary>
			/// The store, build, upgrade, combine-stock and rucksack reasons never carry a detail,
			/// so their ToString is always just the name.
			/// </summary>
			CanNotStore(string name) : base(name, null) { }
		}

		public sealed class CanNotBuildContent : Value
		{
			public static readonly CanNotBuildContent None = new CanNotBuildContent("None");
			public static readonly CanNotBuildContent ShortCoin = new CanNotBuildContent("ShortCoin");
			public static readonly CanNotBuildContent ShortItem = new CanNotBuildContent("ShortItem");
			public static readonly CanNotBuildContent ShortUserLv = new CanNotBuildContent("ShortUserLv");

			CanNotBuildContent(string name) : base(name, null) { }
		}

		public sealed class CanNotUpgrade : Value
		{
			public static readonly CanNotUpgrade None = new CanNotUpgrade("None");
			public static readonly CanNotUpgrade ShortItem = new CanNotUpgrade("ShortItem");
			public static readonly CanNotUpgrade ShortCoin = new CanNotUpgrade("ShortCoin");
			public static readonly CanNotUpgrade ShortUserLv = new CanNotUpgrade("ShortUserLv");
			public static readonly CanNotUpgrade NotUpgradable = new CanNotUpgrade("NotUpgradable");
			public static readonly CanNotUpgrade InvalidState = new CanNotUpgrade("InvalidState");
			public static readonly CanNotUpgrade CombineRunning = new CanNotUpgrade("CombineRunning");
			public static readonly CanNotUpgrade CostOver = new CanNotUpgrade("CostOver");

			CanNotUpgrade(string name) : base(name, null) { }
		}

		public sealed class CanNotExtendCombineStockMax : Value
		{
			public static readonly CanNotExtendCombineStockMax None = new CanNotExtendCombineStockMax("None");
			public static readonly CanNotExtendCombineStockMax ShortDiamond = new CanNotExtendCombineStockMax("ShortDiamond");
			public static readonly CanNotExtendCombineStockMax AlreadyExtendedMax = new CanNotExtendCombineStockMax("AlreadyExtendedMax");

			CanNotExtendCombineStockMax(string name) : base(name, null) { }
		}

		public sealed class CanNotExpandRucksack : Value
		{
			public static readonly CanNotExpandRucksack None = new CanNotExpandRucksack("None");
			public static readonly CanNotExpandRucksack ShortDiamond = new CanNotExpandRucksack("ShortDiamond");

			CanNotExpandRucksack(string name) : base(name, null) { }
		}

		public static string ToDisplayString(CanNotAddContent reason)
		{
			// CostOver and MaxPlacementCountOver get their own text, and None gets an empty
			// string. Every other value, NoSpace and each detail-carrying reason included, falls
			// through to the no-space message, so None has to be tested before the final return.
			if (reason == CanNotAddContent.CostOver) return "コストがたりません";
			if (reason == CanNotAddContent.MaxPlacementCountOver) return "これ以上おけません";
			if (reason == CanNotAddContent.None) return string.Empty;
			return "おく場所がありません";
		}

		public static string ToDisplayString(CanNotStore reason)
		{
			// Unmatched values, None included, give an empty string; the build, upgrade, extend
			// and rucksack overloads below fall through the same way.
			if (reason == CanNotStore.IDZero) return "まだしまえません";
			if (reason == CanNotStore.NotStorable) return "しまえない施設です";
			if (reason == CanNotStore.InvalidState) return "いまはしまえません";
			if (reason == CanNotStore.CombineRunning) return "つくっている途中はしまえません";
			return string.Empty;
		}

		public static string ToDisplayString(CanNotBuildContent reason)
		{
			if (reason == CanNotBuildContent.ShortCoin) return "コインがたりません";
			if (reason == CanNotBuildContent.ShortItem) return "素材がたりません";
			if (reason == CanNotBuildContent.ShortUserLv) return "レベルがたりません";
			return string.Empty;
		}

		/// <summary>
		/// ShortUserLv is a format: {0} is the user level the upgrade needs.
		/// </summary>
		public static string ToDisplayString(CanNotUpgrade reason)
		{
			if (reason == CanNotUpgrade.ShortItem) return "素材がたりません";
			if (reason == CanNotUpgrade.ShortCoin) return "コインがたりません";
			// Returned unformatted: the caller passes it through string.Format with the needed
			// level, otherwise the {0} shows as written.
			if (reason == CanNotUpgrade.ShortUserLv) return "レベル{0}になると大きくできます";
			if (reason == CanNotUpgrade.NotUpgradable) return "これ以上大きくできません";
			if (reason == CanNotUpgrade.InvalidState) return "いまは大きくできません";
			if (reason == CanNotUpgrade.CombineRunning) return "つくっている途中は大きくできません";
			if (reason == CanNotUpgrade.CostOver) return "コストがたりません";
			return string.Empty;
		}

		/// <summary>
		/// ShortDiamond is a format: {0} is the diamonds the extension needs.
		/// </summary>
		public static string ToDisplayString(CanNotExtendCombineStockMax reason)
		{
			// Like the upgrade level text, this is returned with {0} still in place for the caller
			// to fill.
			if (reason == CanNotExtendCombineStockMax.ShortDiamond) return "ダイヤが{0}個ひつようです";
			if (reason == CanNotExtendCombineStockMax.AlreadyExtendedMax) return "これ以上ふやせません";
			return string.Empty;
		}

		public static string ToDisplayString(CanNotExpandRucksack reason)
		{
			// Unlike the combine-stock text, this message takes no number.
			if (reason == CanNotExpandRucksack.ShortDiamond) return "ダイヤがたりません";
			return string.Empty;
		}
	}
}
