/*
 * Attaches a UI particle effect to this object through the shared static uiEffectMgr, which must
 * be set before any instance starts. The manager returns a key, with 0 meaning none. Enable,
 * disable, play and destroy use that key to show, hide or remove the effect.
 */
using UnityEngine;

public class UIEffect : IxleVoMonoBehaviour {
    public static IUIEffectManager uiEffectMgr = null;
    public string WndName;
    public string TagName;
    public string FxName;
    public float xOffset = 0;
    public float yOffset = 0;
    public float zOffset = 0;
    public bool AwakePlay = true;
    public int RQAdd = 1;
    public float Scale = 1;

    private int effectKey = 0;
    public UIWidget topWidget = null;

    public override void _Start()
    {
        base._Start();
        init();
    }

    void init()
    {
        // The key check stops a second registration when play calls init again.
        if (FxName != null && effectKey == 0)
        {
            effectKey = uiEffectMgr.addUIParticleFX(WndName, TagName, FxName, gameObject, 0, xOffset, yOffset, zOffset, true, null, topWidget, RQAdd, Scale, false, false);
            if (!AwakePlay)
            {
                uiEffectMgr.hideByKey(effectKey);
            }
        }
    }
    public override void _OnDisable()
    {
        base._OnDisable();
        // AwakePlay effects are only hidden, so _OnEnable can show them again. Others are removed,
        // and the key is reset so the next play registers anew.
        if(effectKey != 0)
        {
            if(AwakePlay)
                uiEffectMgr.hideByKey(effectKey);
            else
            {
                uiEffectMgr.removeFXByKey(effectKey);
                effectKey = 0;
            }
        }
    }
    public override void _OnEnable()
    {
        base._OnEnable();
        if (effectKey != 0 && AwakePlay)
        {
            uiEffectMgr.showByKey(effectKey);
        }
    }

    /// <summary>
    /// If FxName is null, no effect is registered and the key passed on stays 0.
    /// </summary>
    public void play()
    {
        init();
        uiEffectMgr.showByKey(effectKey);
    }

    public void playEnd()
    {
        uiEffectMgr.hideByKey(effectKey);
    }

    public override void _OnDestroy()
    {
        base._OnDestroy();
        if (effectKey != 0)
        {
            uiEffectMgr.removeFXByKey(effectKey);
            effectKey = 0;
        }
    }
}
