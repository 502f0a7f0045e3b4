/*
 * A scene behaviour that InitMng initialises once when the scene starts.
 */
public interface IInit
{
    void Init();
}
