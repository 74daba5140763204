/*
 * Keeps one ViewFactory per Android Context and runs every registered setup action on each new
 * factory once, when it is first requested. Registrations added after that do not reach factories
 * already cached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Widgets.Droid;

namespace Widgets.Maui.Controls;

using Android.Content;

public class ViewFactoryServiceContainer
{
	private static readonly List<Action<ViewFactory>> _registrations = new List<Action<ViewFactory>>();
	/// <summary>
	/// Keys are held weakly, so a cached factory lives only as long as its context.
	/// </summary>
	private static readonly ConditionalWeakTable<Context, ViewFactory> _cache = new ConditionalWeakTable<Context, ViewFactory>();

	public static void AddRegistration(Action<ViewFactory> registration)
	{
		_registrations.Add(registration);
	}

	public static ViewFactory GetFactory(Context context)
	{
		if (!_cache.TryGetValue(context, out var result))
		{
			_cache.Add(context, result = new ViewFactory(context));
			foreach (var registration in _registrations)
			{
				registration(result);
			}
		}

		return result;
	}
}
