/*
 * Builds a screen's layout composition: finds the concrete class of the game assembly that
 * implements the asked composition interface and constructs it with what its constructor takes,
 * the host and the platform, so a screen only adds its composition class.
 */
using System;
using System.Linq;
using System.Reflection;

namespace UR.Game.Screens
{
	public static class UiCompositions
	{
		public static TComp Create<TComp>(UiPlatform platform)
		{
			return Build<TComp>(platform, null);
		}

		public static TComp Create<THost, TComp>(UiPlatform platform, THost host)
		{
			return Build<TComp>(platform, host);
		}

		static TComp Build<TComp>(UiPlatform platform, object host)
		{
			Type type = typeof(TComp).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(TComp).IsAssignableFrom(t));
			if (type == null) throw new InvalidOperationException("No class implements " + typeof(TComp).Name);
			// The constructor with the most parameters that the platform and the host can fill.
			foreach (ConstructorInfo ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
			{
				ParameterInfo[] ps = ctor.GetParameters();
				object[] args = ps.Select(p => p.ParameterType == typeof(UiPlatform) ? platform
					: host != null && p.ParameterType.IsInstanceOfType(host) ? host : null).ToArray();
				if (args.All(a => a != null)) return (TComp)ctor.Invoke(args);
			}
			throw new InvalidOperationException(type.Name + " has no constructor taking the platform or the host");
		}
	}
}
