/*
 * The service registry and its typed accessors.
 */
using System;
using Xunit;

/// <summary>
/// The Services registry stores one object per interface, and the typed accessors read it from
/// there.
/// </summary>
public class ServicesTests : EngineTest
{
    sealed class FakeToasts : IToasts
    {
        /// <summary>
        /// Live decides whether Toasts.Instance returns the registered object; once it is false,
        /// Instance returns null even though the object is still registered.
        /// </summary>
        public bool Live { get; set; }
        public string Last;
        public void ShowToast(string text) { Last = text; }
        public void ShowActionToast(string text, string actionLabel, Action onAction) { }
        public void ShowWave(string senderName, int senderID) { }
    }

    sealed class FakeStore : IStore
    {
    }

    [Fact]
    public void RegistryHandsOutTheServiceByItsInterface()
    {
        var toasts = new FakeToasts { Live = true };
        Services.Register<IToasts>(toasts);
        Toasts.Instance.ShowToast("hi");
        Assert.Equal("hi", toasts.Last);
        toasts.Live = false;
        Assert.Null(Toasts.Instance);

        Assert.Null(Services.Find<IMatchScreens>());
        // Find returns null for an interface that has nothing registered, while the Views.Match
        // accessor throws InvalidOperationException instead.
        Assert.Throws<InvalidOperationException>(() => Views.Match);
        Assert.Throws<ArgumentNullException>(() => Services.Register<IPassScreen>(null));

        var store = new FakeStore();
        Services.Register<IStore>(store);
        Assert.Same(store, Store.Current);
    }
}
