using UnityEngine;

/// <summary>
/// Keeps the particle effects of UI windows, each addressed by the key that addUIParticleFX answers
/// (never 0: UIEffect reads 0 as "no effect").
/// </summary>
public interface IUIEffectManager
{
    int addUIParticleFX(string wndName, string tagName, string fxName, GameObject parent, int arg5, float xOffset, float yOffset, float zOffset, bool arg9, object arg10, UIWidget topWidget, int rqAdd, float scale, bool arg14, bool arg15);
    void hideByKey(int key);
    void showByKey(int key);
    void removeFXByKey(int key);
}
