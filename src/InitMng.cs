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
        var objectsList = FindObjectsOfType<MonoBehaviour>(true).OfType<IInit>();

        foreach (var obj in objectsList)
        {
            obj.Init();
        }
    }
}
