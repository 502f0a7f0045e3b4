/*
 * The home screen: OnHome navigates back to the home page.
 */
public interface IHomeScreen
{
    bool Live { get; }
    void OnHome();
}
