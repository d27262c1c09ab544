/*
 * Fills the two sex-selection characters with looks and avatars. On first entry, which it detects
 * because the man has no avatar model yet, it copies the user's current looks into the character
 * of the user's sex and gives the other character default looks. On later entry it reuses the
 * loaded models and resets their face, hair and colours. GetNextState passes the selected pair on
 * to StateSelectLooks.
 */
using Island.Model;
using Island.Register;
using System.Collections.Generic;

namespace Island.Esthetic {
	public class StateSelectSex : Register.StateSelectSex {
		public StateSelectSex (UserInfo userInfo) : base(userInfo){}

		protected override void GetCharacters ()
		{
			characters = new Dictionary<int, Character>{
				{1, UnityEngine.GameObject.Find("Man").GetComponent<Character>()},
				{2, UnityEngine.GameObject.Find("Woman").GetComponent<Character>()}
			};


			// A hash round trip gives the user's sex an independent EquippedLooks, so editing it
			// does not change the stored looks.
			if (characters[1].Loader.AvatarModel == null) {
				if (User.Instance.user_info.looks.sex == Gender.Male) {
					// The lookups looks[1] and looks[2] below require Gender.Male and
					// Gender.Female to equal the keys 1 and 2.
					looks = new Dictionary<int, EquippedLooks> {
						{1, EquippedLooks.HashToObject (User.Instance.user_info.looks.ToHash ())},
						{Gender.Female, EquippedLooks.Default (Gender.Female)}
					};
				} else {
					looks = new Dictionary<int, EquippedLooks> {
						{Gender.Male, EquippedLooks.Default (Gender.Male)},
						{2, EquippedLooks.HashToObject (User.Instance.user_info.looks.ToHash ())}
					};
                }
				avatars = new Dictionary<int, EquippedAvatar> {{1, EquippedAvatar.Default (looks [1])}, {2, EquippedAvatar.Default (looks [2])}};

                foreach (var character in characters) {
					character.Value.SetAvatar (avatars [character.Key], looks[character.Key], AvatarLoader.ComponentType.CharaMake);
                }
			}else{
				looks = new Dictionary<int, EquippedLooks> {{1, characters[1].Loader.LooksModel}, {2, characters[2].Loader.LooksModel}};
				avatars = new Dictionary<int, EquippedAvatar> {{1, characters[1].Loader.AvatarModel}, {2, characters[2].Loader.AvatarModel}};

				foreach (KeyValuePair<int, EquippedLooks> kv in looks) {
					EquippedLooks nowLooks = null;
					if (kv.Value.sex == User.Instance.user_info.looks.sex) {
						nowLooks = User.Instance.user_info.looks;			
					}else{
						nowLooks = EquippedLooks.Default(kv.Value.sex);
					}
					kv.Value.hair = nowLooks.hair;
					kv.Value.eyebrow = nowLooks.eyebrow;
					kv.Value.eye = nowLooks.eye;
					kv.Value.mouth = nowLooks.mouth;
					kv.Value.EyeColor = nowLooks.EyeColor;
					kv.Value.HairColor = nowLooks.HairColor;
					kv.Value.SkinColor = nowLooks.SkinColor;
				}
			}
		}

		public override AbstractState GetPrevState() {
			return new StateConfirmCancel (userInfo);
		}

		public override AbstractState GetNextState ()
		{
			// selectedSex chooses which of the two prepared pairs is carried forward.
			userInfo.looks = this.looks [selectedSex];
			userInfo.avatar = this.avatars [selectedSex];
			return new StateSelectLooks (userInfo);
		}
	}
}
