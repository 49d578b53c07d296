/*
 * Runs the tide and vegetation updates on each ZNet.Update frame, but only while the world is
 * ready: from ZNet.Start until ZNet.OnDestroy.
 */
using Tides.Systems;

namespace Tides.Core
{
    internal static class TidesManager
    {
        private static bool _worldReady = false;

        internal static void SetWorldReady(bool ready)
        {
            _worldReady = ready;
        }

        internal static void Update()
        {
            if (!_worldReady)
                return;

            TideSystem.UpdateTides();
            VegetationSystem.Update(TideSystem._lastTideOffset);
        }
    }
}
