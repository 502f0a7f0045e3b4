/*
 * The home scene, there for the whole game. Its UI document, under every screen, holds the home
 * background: the home art (Resources "UITK/Hub/home-bg"), or a server picture a screen loads onto
 * it. HomeView is the home page above it. It is the game's IHomeScreen, registered on Awake, and
 * Live unless a fight or the Rift is open: OnHome closes the open screen and shows the home page on
 * its background. It names the open screen to the presence as its section.
 */
using UnityEngine;
using UnityEngine.UIElements;
using NewUI;

public class HomeScene : UITKView<HomeScene>, IHomeScreen
{
    VisualElement background;

    protected override float SortingOrder => -100f;

    public bool Live => isActiveAndEnabled && !BattleMng.Presentation.SceneOpen && !Views.Shell.RiftLive;

    public Texture2D HomeBackground => Resources.Load<Texture2D>("UITK/Hub/home-bg");

    public HomeView HomeView => global::HomeView.Instance;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Boot() => _ = Instance;

    protected override void Awake()
    {
        base.Awake();
        Services.Register<IHomeScreen>(this);
        DiscordPresenceService.HomeSection = () => View.Current != null ? View.Current.GetType().Name : null;
    }

    public void OnHome()
    {
        if (View.Current != null) Destroy(View.Current.gameObject);
        ShowHomeBackground();
        HomeView.gameObject.SetActive(true);
        HomeView.Show();
    }

    public void ShowHomeBackground() => SetBackground(HomeBackground);

    /// <summary>Shows the fallback, then the picture at url once loaded, while target lives.</summary>
    public void LoadServerBackground(GameObject target, string url, Texture2D fallback)
    {
        SetBackground(fallback);
        TextureAPI.LoadTexture(target, url, tex =>
        {
            if (target != null && tex is Texture2D t) SetBackground(t);
        });
    }

    void SetBackground(Texture2D tex)
    {
        if (background == null || background.panel == null)
        {
            background = UITK.E("home-bg");
            background.pickingMode = PickingMode.Ignore;
            Root.Add(background);
        }
        background.style.backgroundImage = tex != null ? new StyleBackground(tex) : new StyleBackground(StyleKeyword.None);
    }
}
