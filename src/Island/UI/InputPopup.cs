/*
 * Builds a one-line text popup through chained setters. SetPositive stores the caller's callback
 * and registers OnPositive as the button action. OnPositive runs the validator on the current text
 * and either passes the emitted value to the callback or shows the error's message.
 */
using System;
using UniRx;
using UnityEngine;

namespace Island.UI
{
	/// <summary>
	/// A popup asking for one line of text: the positive button hands the text on once the validation lets it
	/// through; a refusal shows its message.
	/// </summary>
	public class InputPopup : PopupContent<InputPopup>
	{
		protected UIInput input;
		protected UILabel subMessage;
		protected UILabel errorLabel;
		protected Action<string> onButton;
		/// <summary>
		/// Used until SetValidation replaces it. The callback receives the validator's output,
		/// which need not be the typed text.
		/// </summary>
		protected Func<string, IObservable<string>> validator = InputConfirmPopup.DefaultValidator;

		public static InputPopup Create()
		{
			return CreateInstance<InputPopup>("Prefabs/NewUI/Common/InputPopup");
		}

		protected override void Awake()
		{
			base.Awake();
			input = myTransform.Find("Input/Label").GetComponent<UIInput>();
			subMessage = myTransform.Find("SubMessage").GetComponent<UILabel>();
			errorLabel = myTransform.Find("Message").GetComponent<UILabel>();
			errorLabel.gameObject.SetActive(false);
		}

		public string Value { get { return input.value; } set { input.value = value; } }

		public InputPopup SetMaxLines(int maxLines)
		{
			input.label.maxLineCount = maxLines;
			return this;
		}

		public InputPopup SetPlaceholder(string placeholder)
		{
			input.defaultText = placeholder;
			return this;
		}

		public InputPopup SetSubMessage(string text)
		{
			subMessage.text = text;
			return this;
		}

		public InputPopup SetValidation(Func<string, IObservable<string>> validator)
		{
			this.validator = validator;
			return this;
		}

		public InputPopup SetPositive(string label, Action<string> onPositive)
		{
			onButton = onPositive;
			return SetPositive(label, OnPositive);
		}

		protected void OnPositive()
		{
			// Nothing reaches onButton until the validator emits; an error only sets and shows the
			// message label.
			validator(input.value).Subscribe(text => { if (onButton != null) onButton(text); }, e => {
				errorLabel.text = e.Message;
				errorLabel.gameObject.SetActive(true);
			});
		}
	}
}
