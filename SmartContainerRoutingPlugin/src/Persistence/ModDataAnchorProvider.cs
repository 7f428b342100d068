using SmartContainerRouting.Core.Persistence;
using UnityEngine;

namespace SmartContainerRouting.Plugin.Persistence
{
    /// <summary>
    /// The one ZDO that carries the mod's shared data (the group registry under SCR_Groups).
    /// The server creates it when the world has none and keeps it in the parking cell;
    /// every other machine finds the same ZDO. Null while there is no world.
    /// </summary>
    internal static class ModDataAnchorProvider
    {
        private const string AnchorPrefab = "SCR_ModDataAnchor";
        // Searching walks every ZDO, so a missing anchor is looked for once a second, not every frame.
        private const float SearchIntervalSeconds = 1f;

        private static readonly System.Collections.Generic.List<ZDO> Found = new System.Collections.Generic.List<ZDO>();
        private static ZDOMan _world;
        private static ZDO _anchor;
        private static float _nextSearch;

        public static ZDO GetOrCreate()
        {
            var zdoMan = ZDOMan.instance;
            if (zdoMan == null || ZNet.instance == null)
            {
                _world = null;
                _anchor = null;
                return null;
            }

            if (_world != zdoMan)
            {
                _world = zdoMan;
                _anchor = null;
                _nextSearch = 0f;
            }

            if (_anchor != null && zdoMan.GetZDO(_anchor.m_uid) == null)
            {
                _anchor = null;
            }

            if (_anchor == null && Time.unscaledTime >= _nextSearch)
            {
                _nextSearch = Time.unscaledTime + SearchIntervalSeconds;
                _anchor = Find(zdoMan);
                if (_anchor == null && ZNet.instance.IsServer())
                {
                    _anchor = zdoMan.CreateNewZDO(
                        new Vector3(AnchorPlacement.ParkX, 0f, AnchorPlacement.ParkZ), AnchorPrefab.GetStableHashCode());
                }
            }

            if (_anchor != null && ZNet.instance.IsServer())
            {
                var position = _anchor.GetPosition();
                if (AnchorPlacement.NeedsParking(position.x, position.z))
                {
                    _anchor.SetPosition(new Vector3(AnchorPlacement.ParkX, position.y, AnchorPlacement.ParkZ));
                }
            }

            return _anchor;
        }

        private static ZDO Find(ZDOMan zdoMan)
        {
            Found.Clear();
            var index = 0;
            while (!zdoMan.GetAllZDOsWithPrefabIterative(AnchorPrefab, Found, ref index))
            {
            }

            return Found.Count > 0 ? Found[0] : null;
        }
    }
}
