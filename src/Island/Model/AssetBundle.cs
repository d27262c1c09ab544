/*
 * Plain data for one asset bundle: path, name, version, CRC, URL.
 */
using LitJson;

namespace Island.Model {
	public class AssetBundle {
		public string path;
		public string name;
		public int version;
		public uint crc;
		public string app_version;
		public string url;
	}
}
