/*
 * The login screen, looked up through Services.
 */
public interface ILoginScreen
{
    bool Live { get; }
}
