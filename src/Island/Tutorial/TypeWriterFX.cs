/*
 * Reveals text in the attached UILabel one character at a time, pausing WaitSeconds between steps,
 * and calls CallBack when the text is complete or Stop is called. Write starts the textWriter
 * coroutine through a Task wrapper, and IsBusy reports whether it still runs. NGUI color tags,
 * "[-]" and six-digit hex codes like "[ff0000]", are appended whole with no pause, so the label
 * never shows a partial tag.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;
using System;

namespace Island.Tutorial{
// 必ずUILabelと一緒に使うことにします。
[RequireComponent(typeof(UILabel))]
public class TypeWriterFx : MonoBehaviour {
	public float WaitSeconds = 0.03f;
	// TypeWriterのインスタンス
	private Task TaskInstance;
	
	public System.Action CallBack;

	// Taskが動作中かを知るためのプロパティ
	public bool IsBusy {
		get {
			return TaskInstance != null ? TaskInstance.Running : false;
		}
	}
	
	/// <summary>
	/// 指定の文字を一文字ずつ表示させるよ
	/// </summary>
	/// <param name="text">テキスト</param>
	public void Write(string text) {
		// Taskインスタンスを生成します。
		TaskInstance = new Task (textWriter (text));
	}
	
	/// <summary>
	/// 文字表示を中断するよ
	/// </summary>
	public void Stop() {
		// 動作中のタスクを中断します。
		TaskInstance.Stop();
		// TypeWriterのインスタンスがリリースされます。
		TaskInstance = null;
		Extention.Call(CallBack);
	}
	
	private IEnumerator textWriter(string text) {
		int len = 0;
		StringBuilder sb = new StringBuilder ();
		UILabel label = GetComponent<UILabel> ();
		
		label.text = sb.ToString ();
		// Anchored, so only an exact 8-character tag such as [1a2b3c] matches.
		Regex r = new Regex (@"^\[[0-9A-Fa-f]{6}\]$");
		
		yield return new WaitForSeconds (WaitSeconds);
		while (len < text.Length) {
			string txt = text.Substring (len, 1);
			if (txt == "[") {
				int tagStart = len;
				
				// A "[" that starts neither tag leaves len unchanged and is printed as an ordinary
				// character below.
				if (len + 3 <= text.Length) {
					txt = text.Substring (len, 3);
					if (txt == "[-]") {
						sb.Append (txt);
						len += 3;
					} else {
						if (len + 8 <= text.Length) {
							txt = text.Substring (len, 8);
							if (r.IsMatch(txt)) {
								sb.Append (txt);
								len += 8;
							}
						}
					}
				}
				
				
				if (len >= text.Length)
					break;
				// Back-to-back tags are consumed on the next pass without a pause. Otherwise the
				// character after the tag is shown with it, so "[ff0000]Hi" first displays
				// "[ff0000]H".
				if (len != tagStart && text.Substring (len, 1) == "[")
					continue;
				
			}
			
			sb.Append (text.Substring (len, 1));
			label.text = sb.ToString ();
			
			++len;
			
			yield return new WaitForSeconds (WaitSeconds);
		}
		
		Extention.Call(CallBack);
		
		yield break;
	}
}
}
