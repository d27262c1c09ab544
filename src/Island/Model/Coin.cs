/*
 * Empty class whose only content is its Singleton<Coin> base.
 */
using Island;
using LitJson;

namespace Island.Model {
	public class Coin : Singleton<Coin> {

	}

}
