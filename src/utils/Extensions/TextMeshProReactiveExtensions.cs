/*
 * Extensions that bind an observable to a TextMeshProUGUI by writing each emitted value, its
 * ToString or a selector's result into the text. Disposing the returned subscription stops the
 * updates.
 */
using System;
using TMPro;
using UniRx;

namespace Utils.Extensions
{
	public static class TextMeshProReactiveExtensions
	{
		public static IDisposable SubscribeToText(this IObservable<string> source, TextMeshProUGUI text)
		{
			return source.SubscribeWithState(text, (x, t) => t.text = x);
		}

		public static IDisposable SubscribeToText<T>(this IObservable<T> source, TextMeshProUGUI text)
		{
			return source.SubscribeWithState(text, (x, t) => t.text = x.ToString());
		}

		public static IDisposable SubscribeToText<T>(this IObservable<T> source, TextMeshProUGUI text, Func<T, string> selector)
		{
			return source.SubscribeWithState2(text, selector, (x, t, s) => t.text = s(x));
		}
	}
}
