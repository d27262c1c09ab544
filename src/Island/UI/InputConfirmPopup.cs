/*
 * A popup with a text field, configured through chained setters that each return the popup.
 * Pressing the positive button runs the validator on the input. Only a value the validator emits
 * reaches the caller's callback; an error instead shows its Message in the hidden error label.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Island.UI
{
	public class InputConfirmPopup : PopupContent<InputConfirmPopup>
	{
		/// <summary>
		/// Fails for null or empty text and otherwise passes the text on unchanged; a replacement
		/// validator must likewise emit the accepted value or raise an error whose Message is
		/// displayed.
		/// </summary>
		public static readonly Func<string, IObservable<string>> DefaultValidator = text =>
		{
			if (string.IsNullOrEmpty(text))
			{
				return Observable.Throw<string>(new Exception("文字を入力してください"));
			}

			return Observable.Return(text);
		};

		protected GameObject errorMessage;
		protected UILabel errorLabel;
		protected UIInput input;
		protected UILabel topMessage;
		protected UILabel bottomMessage;
		protected Action<string> onButton;
		protected Func<string, IObservable<string>> validator = DefaultValidator;

		public static InputConfirmPopup Create()
		{
			return CreateInstance<InputConfirmPopup>("Prefabs/NewUI/Common/InputConfirmPopup");
		}

		protected override void Awake()
		{
			base.Awake();
			errorMessage = cachedTransform.Find("Message").gameObject;
			errorLabel = errorMessage.GetComponent<UILabel>();
			topMessage = cachedTransform.Find("TopMessage").GetComponent<UILabel>();
			bottomMessage = cachedTransform.Find("BottomMessage").GetComponent<UILabel>();
			input = cachedTransform.Find("Input/Label").GetComponent<UIInput>();
			errorMessage.SetActive(false);
		}

		public InputConfirmPopup SetText(string topText, string bottomText)
		{
			topMessage.text = topText;
			bottomMessage.text = bottomText;
			return this;
		}

		protected void OnPositive()
		{
			// After SetValidation(null) the raw input goes straight to the callback.
			if (validator != null)
			{
				validator(input.value).Subscribe(validated => onButton.Call(validated), e =>
				{
					errorLabel.text = e.Message;
					errorMessage.SetActive(true);
				});
			}
			else
			{
				onButton.Call(input.value);
			}
		}

		public InputConfirmPopup SetMaxLines(int maxLines)
		{
			input.label.maxLineCount = maxLines;
			return this;
		}

		public InputConfirmPopup SetPlaceholder(string placeholder)
		{
			input.defaultText = placeholder;
			return this;
		}

		public InputConfirmPopup SetValidation(Func<string, IObservable<string>> validator)
		{
			this.validator = validator;
			return this;
		}

		/// <summary>
		/// Stores the caller's callback and registers OnPositive as the base button action, so
		/// validation always runs between the button and the callback.
		/// </summary>
		public InputConfirmPopup SetPositive(string label, Action<string> onPositive)
		{
			onButton = onPositive;
			return SetPositive(label, OnPositive);
		}
	}
}
