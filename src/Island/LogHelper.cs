/*
 * Turns Unity log messages into a UniRx stream: LogginAsObservable creates one shared subject on
 * first use, re-registers Unity's single log callback on every call, and forwards each message to
 * subscribers as a LogData.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island
{
public class LogData
{
	public string Condition;
	public string StackTrace;
	public LogType LogType;


	public override string ToString ()
	{
		return string.Format ("Condition = {0}, StackTrace = {1}, LogType: {2}", Condition, StackTrace, LogType);
	}
}

public static class LogHelper
{
	private static Subject<LogData> subject;

	public static IObservable<LogData> LogginAsObservable ()
	{
		if (subject == null) {
			subject = new Subject<LogData>();
		}
		Application.RegisterLogCallback((condition, stackTrace, type) => {
			subject.OnNext(new LogData
				{
					Condition = condition, StackTrace = stackTrace, LogType = type
				}); });
		return subject.AsObservable();
	}
}

}
