/*
 * Event codes, one byte each, that name the kinds of custom network events. The sender passes a
 * code to NetworkManager.RaiseEvent, and each listener keeps only the events whose eventCode
 * equals its constant. EffectManager uses EffectManagerInstantiate this way. Every value must stay
 * unique, or one listener would also act on another kind of event. The largest value is 180, so
 * every code fits in a byte and stays below 200, the range Photon keeps for its own event codes.
 */
namespace Island {
	public class CustomEventCode {

		/// <summary>
		/// Zero is kept apart from the real codes.
		/// </summary>
		public const byte None = 0;

		public const byte ForceExit = 3;
		public const byte PhotonSynchronizer = 4;
		public const byte Ready = 5;
		public const byte GiveItem = 8;

		public const byte ChangeAvatarColor = 9;

		public const byte ChangeAvatar = 10;

		public const byte SyncCharacterPosition = 12;

		public const byte PickUpAndRepopItem = 14;
		public const byte NetworkObjectRequest = 20;
		public const byte NetworkObjectResponse = 21;

		public const byte SetContributionCount = 22;

		/// <summary>
		/// Raised by EffectManager.Fire with a hashtable payload, and filtered in
		/// EffectManager.Awake.
		/// </summary>
		public const byte ShowAttackResult = 23;

		public const byte EffectManagerInstantiate = 24;

		public const byte Chat = 25;

		public const byte ActivateGate = 26;

		/// <summary>
		/// Codes from 100 up form their own block, apart from the 3 to 26 group above.
		/// </summary>
		public const byte PreloadStage = 100;
		public const byte StageStart = 101;
		public const byte StageClear = 102;
		public const byte ReturnStart = 103;
		public const byte Continue = 104;
		public const byte MoveTile = 105;
		public const byte GetFullReConnectionInfo = 106;

		public const byte AttackTree = 110;
		public const byte AttackMine = 111;
		public const byte AttackFishing = 112;
		public const byte AttackEnemy = 113;

		public const byte GetDamage = 114;

		public const byte ReceiveGatherDrop = 120;
		public const byte PickGatherDropItem = 121;

		public const byte GetDropItem = 130;

		public const byte SendPresent = 140;
		public const byte GetPresent = 141;
		public const byte RejectPresent = 142;

		public const byte DisposeItem = 143;

		public const byte UseItemForFriend = 144;
		public const byte UseItemForMyself = 145;

		public const byte GoalGate = 150;

		public const byte JointEmotionSuccess = 160;

		public const byte ExtendTensionFeaver = 170;

		public const byte NoStamina = 180;
	}

}
