/*
 * On Awake, calls Init once on every MonoBehaviour in the loaded scenes that implements IInit,
 * inactive ones included.
 */
using System.Linq;
using UnityEngine;

public class InitMng : MonoBehaviour
{
    private void Awake()
    {
        foreach (var obj in FindObjectsOfType<MonoBehaviour>(true).OfType<IInit>())
        {
            obj.Init();
        }
    }
}
