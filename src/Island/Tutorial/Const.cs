/*
 * Shared constants for the tutorial: the name of a parent object, a resource path prefix, one key
 * string and a set of integer IDs.
 */
namespace Island.Tutorial {
public class Const
{
    /// <summary>
    /// Has the same text as the name Util.Instantiate gives the NGUI parent object it creates,
    /// though that method uses its own literal.
    /// </summary>
    public const string ObjsParent = "TutorialObjs";
    public const string Prefix = "Prefabs/Tutorial/";
    public const string Bitcategories = "bitcategories";

    public const int Kinoeda = 1030299;
    public const int Wara = 1030327;
    public const int Asa = 2010306;
    public const int Tokudaiyashinomi = 1032151;
    public const int Satsumaimo = 1050195;
    public const int Tsukaisuteligher = 1060588;
    public const int Oretaita = 1030577;
    public const int Kinomarubou = 1010068;
    public const int InoshishiId = 100301;
    public const int Koya = 1010001;
}
}
