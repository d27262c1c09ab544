namespace Island.UI
{
	/// <summary>
	/// Popup telling of an error that stops the current action; same fluent API as TextPopup.
	/// </summary>
	public class ErrorPopup : PopupContent<ErrorPopup>
	{
		protected UILabel label;

		public static ErrorPopup Create()
		{
			return CreateInstance<ErrorPopup>("Prefabs/NewUI/Common/ErrorPopup");
		}

		protected override void Awake()
		{
			base.Awake();
			label = myTransform.Find("Label").GetComponent<UILabel>();
		}

		public ErrorPopup SetText(string text)
		{
			label.text = text;
			return this;
		}
	}
}
