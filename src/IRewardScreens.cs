/*
 * The reward screens, looked up through Views.Rewards.
 */
public interface IRewardScreens
{
}
