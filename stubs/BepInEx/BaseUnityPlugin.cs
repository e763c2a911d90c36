// Stand-in for BepInEx: the loader adds a BaseUnityPlugin to a GameObject; its BepInPlugin names the plug-in.
using System;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }
}
