/*
 * The match screens, looked up through Views.Match.
 */
public interface IMatchScreens
{
}
