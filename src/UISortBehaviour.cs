using UnityEngine;

/// <summary>
/// Draws the renderers of its object and the object's children right after topWidget: each gets its
/// own material with the widget's render queue plus rqAdd.
/// </summary>
public class UISortBehaviour : MonoBehaviour
{
    public void init(UIWidget topWidget, int rqAdd)
    {
        // Without a widget there is nothing to draw after; the renderers keep their queues.
        if (topWidget == null)
        {
            return;
        }
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.material.renderQueue = topWidget.renderQueue + rqAdd;
        }
    }
}
