/*
 * Gathers shared game values in one static class: version text, object tags, quest costs,
 * timeouts, item ids, hours, diamond costs, trash items, tension and stamina ranges and
 * PlayerPrefs keys. All are compile-time constants except the dictionary and list, which are
 * static readonly; their contents can still be changed at runtime by any code.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Island
{
    public static class Constants
    {
#region App

		public const string AppVersion = "1.1.0";

#endregion //App

#region Tag

		public const string GroundTag = "Ground";

		public const string ObjectTag = "Object";

		public const string CharacterTag = "Character";

#endregion // Tag

#region Quest

		/// <summary>
		/// QuestContinueStamina equals StaminaMax, 500.
		/// </summary>
		public const int QuestContinueDiamond = 50;

		public const int QuestContinueStamina = 500;

		public const int ForceExitLimitSeconds = 300; // 5 minutes

#endregion // Quest

#region Auth

		public const double APITimeoutSeconds = 4.0;

		public const double TimeoutSeconds = 10.0;

#endregion // Auth

#region Item

		public const int TrashObjId = 8010001;

		public const int HomeObjId = 1010001;

		public const float ItemUseCoolTimeSeconds = 0.5f;

#endregion // Item

#region HomeTime

		public const int DaytimeFrom = 7;

		public const int DaytimeTo = 18;

#endregion // HomeTime

        /// <summary>
        /// Only keys 2 through 7 exist; reading any other key with the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, int> CombineLineExtendNeedDiamond = new Dictionary<int, int>()
        {
            { 2, 25 },
            { 3, 50 },
            { 4, 125 },
            { 5, 250 },
            { 6, 425 },
            { 7, 650 }
        };

        /// <summary>
        /// Five entries, each with a second value of 1; being a shared list, an Add or Remove
        /// anywhere changes it for every user.
        /// </summary>
        public static readonly List<ItemPair> TrashList = new List<ItemPair>() {
            new ItemPair(1060103, 1),
            new ItemPair(2061923, 1),
            new ItemPair(3061924, 1),
            new ItemPair(4061925, 1),
            new ItemPair(5061926, 1)
        };

        public const int ManureFactor = 2;

        /// <summary>
        /// Tension runs from 0 to 1000, starting at 500, with 100 as the low threshold.
        /// </summary>
        public const int TensionMin = 0;
        public const int TensionDefault = 500;
        public const int TensionMax = 1000;
        public const int TensionLow = 100;

        public const int StaminaMin = 0;
        public const int StaminaMax = 500;

        /// <summary>
        /// PlayerPrefs key names; renaming one drops values already saved under the old name.
        /// </summary>
        public const string PlayerPrefsUnsavedStamina = "Island_UnsavedStamina";

        public const string PlayerPrefsReConnectionInfo = "Island_ReConnectionInfo";

        /// <summary>
        /// Character死亡時のカウントダウン秒数
        /// </summary>
        public const double DeadCountDownSeconds = 10;

        /// <summary>
        /// ラッキーチケット ダイヤ換算
        /// </summary>
        public const int RateOfSubstituteDiamondForItem = 4;
    }
}
