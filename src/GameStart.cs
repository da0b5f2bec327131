using UnityEngine;

/// <summary>
/// The game's start component, added by GameLauncher once the start-up work is done.
/// </summary>
public class GameStart : MonoBehaviour
{
    private void Start()
    {
        UIEffect.uiEffectMgr = UIEffectManager.Instance;
        GameLauncher.Instance.destroyLoadWnd();
    }
}
