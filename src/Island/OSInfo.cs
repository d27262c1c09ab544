/*
 * Collects Android app and device details through Unity's Java bridge and joins them into a
 * semicolon-separated user-agent string. Each getter looks its value up on the first call and
 * keeps it in a field. When a Java call throws, the error is logged and the field stays null, so a
 * later call tries again. The device UUID is read from the app's shared preferences, or generated
 * and stored there on first run. Callers receive it only as an MD5 hex digest or as RSA-encrypted
 * hex.
 */
using UnityEngine;

namespace Island {
	public class OSInfo : Singleton<OSInfo> {
		//UUID用公開鍵
		public const string UUID_PUBLIC_KEY = "<RSAKeyValue><Modulus>ptmN61WzCcuxB8fhYfqeex18wFSa2mA+EPuZl2f2PmL/alNe8TYBXlk8ZgepzajPLD+iT6I9SF98dIILWACnOQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		//RegistrationID用公開鍵
		public const string REGID_PUBLIC_KEY = "<RSAKeyValue><Modulus>2liRYJkmUBjoZQWNQSxA1SaTPHiwee1NbRgWqYvaQVkVWqbhL2v3ayM1w55EhdnknzI30rV/dXH+P+NSVb6A7quWlgjkKWTkT3BdJ5fAyHxjnbkTXphgdUU9zmbkukfkK0N5IaPpRHB8dT9SAJB3iY8aIPBoS3F5FCVhswpYFRboyWGcT3l1PB3FZ9KYvg7IUf7w9W8cJoydBEKCy0dOqMIu7T+3SPltDaRGhwmxGoeAwePgjvaJnXwqgjJgPacuoWK+9LN5sPpTiYN0F3B/ql7pM7ffkG12Z+YeuASegZKJmejBOP4ev77QIplJwbXLs/QYt1qZc8SxidNvAU2D8Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		string appVer;
		string deviceName;
		string osVer;
		string uuid;
		string hashedUuid;
		string encryptedUuid;
		string userAgent;

		// アプリケーションバージョンを取得する
		public string getAppVer () {
			// A non-null field means an earlier lookup succeeded, so the Java calls below run only
			// while it is still null.
			if (appVer != null) {
				return appVer;
			}

			try {
				var cls = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				var activity = cls.GetStatic<AndroidJavaObject> ("currentActivity");
				var pm = activity.Call<AndroidJavaObject> ("getPackageManager");
				var package = activity.Call<AndroidJavaObject> ("getPackageName");
				// Flags 0 asks for basic package info, from which the user-visible versionName
				// string is read.
				var info = pm.Call<AndroidJavaObject> ("getPackageInfo", new object[] { package, 0 });
				appVer = info.Get<string> ("versionName");
			}
			catch (System.Exception e) {
				Debug.Log (e.Message);
			}

			Debug.Log ("appVer : " + appVer);

			return appVer;
		}

		// 機種情報を取得
		public string getDeviceName ()
		{
			if (deviceName != null) {
				return deviceName;
			}

			try {
				var cls = new AndroidJavaClass ("android.os.Build");
				// The model gets a ";Android" suffix, so in the user agent this one piece spans
				// two semicolon-separated fields, for example "ABC-1;Android".
				deviceName = cls.GetStatic<string> ("MODEL") + ";Android";
			}
			catch (System.Exception e) {
				Debug.Log (e.Message);
			}

			Debug.Log ("deviceName : " + deviceName);

			return deviceName;
		}

		// OSのバージョンを取得
		public string getOsVer ()
		{
			if (osVer != null) {
				return osVer;
			}

			try {
				var cls = new AndroidJavaClass ("android.os.Build$VERSION");
				osVer = cls.GetStatic<string> ("RELEASE");
			}
			catch (System.Exception e) {
				Debug.Log (e.Message);
				log (e.Message);
			}

			Debug.Log ("OsVer : " + osVer);

			return osVer;
		}

		// UUIDを取得
		string getUuid () {
			if (uuid != null) {
				Debug.Log (uuid);
				return uuid;
			}

			AndroidJavaClass up = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject> ("currentActivity");

			// UUIDを保存、取得するための処理
			AndroidJavaObject preferences = currentActivity.Call<AndroidJavaObject> ("getSharedPreferences", "pref", 0);
			AndroidJavaObject editor = preferences.Call<AndroidJavaObject> ("edit");

			// UUIDが確認できない場合は新規生成して保存
			uuid = preferences.Call<string> ("getString", "UUID", string.Empty);
			// getString returns the empty default when no UUID was stored yet. In that case a
			// random one is generated and committed, so later launches read back the same value.
			if (uuid == string.Empty) {
				// UUIDを生成する
				AndroidJavaObject javaUUID = new AndroidJavaClass ("java.util.UUID");
				AndroidJavaObject randomUUID = javaUUID.CallStatic<AndroidJavaObject> ("randomUUID");

				uuid = randomUUID.Call<string> ("toString");

				// 生成したUUIDを保存する
				editor = editor.Call<AndroidJavaObject> ("putString", "UUID", uuid);
				bool checkOut = editor.Call<bool> ("commit");
				
			}
			
			return uuid;
		}

		// UUIDをハッシュ値にして返す
		public string getHashedUuid () {
			if (hashedUuid != null) {
				return hashedUuid;
			}
			// getUuid must run first because it fills the uuid field that the next line hashes.
			// The value assigned here is overwritten at once.
			hashedUuid = getUuid();

			hashedUuid = getHashedStr(uuid);

			return hashedUuid;
		}

		// UUIDを暗号化して返す
		public string getEncryptedUuid () {
			if (encryptedUuid != null) {
				return encryptedUuid;
			}
			encryptedUuid = getUuid();

			// PKCS#1 v1.5 encryption pads randomly, so each run gives different ciphertext.
			// Caching keeps one value for the whole session.
			encryptedUuid = encryptRsa (encryptedUuid, UUID_PUBLIC_KEY);

			return encryptedUuid;
		}

		// UserAgentを組み立てて返す
		public string getUserAgent () {
			if (userAgent != null) {
				return userAgent;
			}

			// The order is app version, device name, OS version, hashed UUID, then encrypted UUID,
			// and each piece is followed by ";", including the last. A null piece concatenates as
			// empty. The finished string is cached and not rebuilt.
			userAgent = string.Empty;
			userAgent += Singleton<OSInfo>.Instance.getAppVer(); 																											// アプリケーションVersion(master)
			userAgent += ";";
			userAgent += Singleton<OSInfo>.Instance.getDeviceName();																							// 機種情報
			userAgent += ";";
			userAgent += Singleton<OSInfo>.Instance.getOsVer();																														// OSバージョン
			userAgent += ";";
			userAgent += Singleton<OSInfo>.Instance.getHashedUuid();																											// UUID
			userAgent += ";";
			userAgent += Singleton<OSInfo>.Instance.getEncryptedUuid();
			userAgent += ";";

			return userAgent;
		}

		public static string getHashedStr(string str){
			// 文字列をbyte配列に変換する
			byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
			// ハッシュ生成のための処理
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
			// ハッシュ値を生成
			byte[] dest = md5.ComputeHash(data);
			// ハッシュ値を文字列に戻す
			md5.Clear();
			// BitConverter gives uppercase pairs joined by dashes, such as "0A-FF". Lowering and
			// stripping the dashes yields "0aff", so the 16-byte digest becomes 32 hex characters.
			string hashStr = System.BitConverter.ToString(dest).ToLower().Replace("-", string.Empty);
			
			return hashStr;
		}

		/// <summary>
		/// Loads the public key from XML and encrypts the UTF-8 bytes with PKCS#1 v1.5 padding
		/// (false means no OAEP). The hex output is twice the modulus length in bytes. Input longer
		/// than the modulus length minus 11 bytes makes Encrypt throw.
		/// </summary>
		public static string encryptRsa(string str, string publicKey){
			System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();

			//公開鍵を指定
			RSA.FromXmlString(publicKey);
			//暗号化するデータを配列に格納
			byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
			//データを暗号化する
			byte[] encrypt_data = RSA.Encrypt(data, false);

			//値を文字列に戻す
			string encryptStr = System.BitConverter.ToString(encrypt_data).ToLower().Replace("-", string.Empty);
			
			return encryptStr;
		}

		public static void log(string msg){
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject myPlugin = new AndroidJavaObject("com.drop.UnityUtil");
			myPlugin.Call("log", msg);
		}
	}
}
