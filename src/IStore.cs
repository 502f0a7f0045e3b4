/*
 * The in-app store service, looked up through Store.Current.
 */
public interface IStore
{
}
