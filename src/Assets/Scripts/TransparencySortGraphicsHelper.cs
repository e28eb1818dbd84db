/*
 * At runtime load, sets transparency sorting to a custom axis along world y, so renderers are
 * ordered by their height.
 */
using UnityEngine;
using UnityEngine.Rendering;

internal class TransparencySortGraphicsHelper
{
    static TransparencySortGraphicsHelper()
    {
        OnLoad();
    }

    [RuntimeInitializeOnLoadMethod]
    private static void OnLoad()
    {
        GraphicsSettings.transparencySortMode = TransparencySortMode.CustomAxis;
        GraphicsSettings.transparencySortAxis = new Vector3(0, 1, 0);
    }
}
