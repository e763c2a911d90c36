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
        public string GUID;
        public string Name;
        public string Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }
}
