/*
 * The pass screen, looked up through Views.Pass.
 */
public interface IPassScreen
{
}
