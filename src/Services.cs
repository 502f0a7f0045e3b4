/*
 * Keeps one implementation per service type in a static dictionary and layers typed entry points
 * on it. Get-based accessors throw when the service is missing, and Find-based ones return null.
 * The screen accessors also return null for a registered service that is not Live.
 */
using System;
using System.Collections.Generic;

// Typed service registry.
public static class Services
{
    static readonly Dictionary<Type, object> registered = new Dictionary<Type, object>();

    public static void Register<T>(T implementation) where T : class
    {
        // Keyed by the type argument rather than the object's runtime type, so Register<IStore>(s)
        // is found only as IStore. Registering the same type again replaces the earlier
        // implementation.
        registered[typeof(T)] = implementation ?? throw new ArgumentNullException(nameof(implementation));
    }

    public static T Get<T>() where T : class
    {
        if (registered.TryGetValue(typeof(T), out var service)) return (T)service;
        throw new InvalidOperationException("Service not registered: " + typeof(T).Name);
    }

    public static T Find<T>() where T : class
    {
        return registered.TryGetValue(typeof(T), out var service) ? (T)service : null;
    }
}

// Typed entry point for the UI popup manager.
public static class Popups
{
    /// <summary>
    /// Services.Get throws when no IPopups is registered, so null comes back only for one that is
    /// registered but not Live.
    /// </summary>
    public static IPopups Instance
    {
        // Only a live service is returned; otherwise null.
        get { var s = Services.Get<IPopups>(); return s.Live ? s : null; }
    }
}

// Same pattern as Popups: the registered service when it is live, otherwise null.
public static class LoginScreen
{
    public static ILoginScreen Instance
    {
        get { var s = Services.Get<ILoginScreen>(); return s.Live ? s : null; }
    }
}

public static class HomeScreen
{
    public static IHomeScreen Instance
    {
        get { var s = Services.Get<IHomeScreen>(); return s.Live ? s : null; }
    }
}

public static class Toasts
{
    public static IToasts Instance
    {
        get { var s = Services.Get<IToasts>(); return s.Live ? s : null; }
    }
}

public static class Store
{
    public const string NotInitialized = "StoreNotInitialized";           // store initialization still pending

    // Shared access to the registered store service; null until one is registered.
    public static IStore Current
    {
        // Uses Find, so unlike the Views accessors this returns null instead of throwing.
        get { return Services.Find<IStore>(); }
    }
}

// Typed entry points for the view controllers. Each throws when no service is registered.
public static class Views
{
    public static IUIShell Shell
    {
        get { return Services.Get<IUIShell>(); }
    }

    public static IBootScreens Boot
    {
        get { return Services.Get<IBootScreens>(); }
    }

    public static IRewardScreens Rewards
    {
        get { return Services.Get<IRewardScreens>(); }
    }

    public static IPassScreen Pass
    {
        get { return Services.Get<IPassScreen>(); }
    }

    public static ISocialScreens Social
    {
        get { return Services.Get<ISocialScreens>(); }
    }

    public static IMatchScreens Match
    {
        get { return Services.Get<IMatchScreens>(); }
    }
}
