/*
 * The news of the game's server, among them the background pictures of the screens. They are
 * fetched the first time they are asked for while logged in, and read as null until then.
 */
public class NewsMng
{
    static NewsMng instance;
    public static NewsMng Instance => instance ?? (instance = new NewsMng());

    string mobileBackground1URL;
    bool asked;

    public string MobileBackground1URL
    {
        get
        {
            if (!asked && ServerMng.Instance != null && !string.IsNullOrEmpty(ServerMng.Instance.AccessToken))
            {
                asked = true;
                ServerCalls.Send("news.get", null, d => mobileBackground1URL = d.Get<string>("mobileBackground1URL"), _ => asked = false);
            }
            return mobileBackground1URL;
        }
    }
}
