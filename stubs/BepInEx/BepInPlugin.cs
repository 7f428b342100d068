// Stand-in for the BepInEx loader: the attributes a plug-in class carries.
using System;

namespace BepInEx
{
    /// <summary>Names a plug-in: its unique id and display name (and version).</summary>
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }

        public string Name { get; }
    }

    /// <summary>Names a plug-in that must not be loaded next to this one; nothing checks it here.</summary>
    public class BepInIncompatibility : Attribute
    {
        public BepInIncompatibility(string IncompatibilityGUID)
        {
        }
    }
}
