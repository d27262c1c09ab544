/*
 * Plain data pairing a name with its list of asset strings.
 */
using System.Collections.Generic;
using LitJson;

namespace Island.Model {
	public class AssetPathInfo {
		public string name;
		public List<string> assets;
	}
}
