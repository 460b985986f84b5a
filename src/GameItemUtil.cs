using UnityEngine;

public class GameItemUtil
{
    private static int layerMask;
    
    /// <summary>
    /// This is cached on first use. If the layer does not exist, NameToLayer gives -1, the shift
    /// gives a nonzero mask, and the cache is never retried.
    /// </summary>
    public static int TouchObjectLayerMask
    {
        get
        {
            if (0 == layerMask)
            {
                layerMask = 1 << LayerMask.NameToLayer("TouchInput");
            }
            return layerMask;
        }
    }

    /// <summary>
    /// Returns the first pressed touch among the first two. Otherwise it falls back to the mouse,
    /// so the result may not be a pressed input.
    /// </summary>
    public static UICamera.MouseOrTouch GetInput()
    {
        for (var i = 0; i < 2; ++i)
        {
            var to = UICamera.GetTouch(i);
            if (to != null && to.pressed)
            {
                return to;
            }
        }

        return UICamera.GetMouse(0);
    }

    public static bool Raycast(Ray ray, out RaycastHit outHit)
    {
        // The ray reaches at most 50 units and hits only the TouchInput layer.
        return Physics.Raycast(ray, out outHit, 50.0f, TouchObjectLayerMask);
    }
}
