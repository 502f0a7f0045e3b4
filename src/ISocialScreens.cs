/*
 * The social screens, looked up through Views.Social.
 */
public interface ISocialScreens
{
}
