/*
 * In Arabic, mirrors this object's UISprite horizontally on Awake by flipping the sign of its
 * local x scale.
 */
using UnityEngine;

public class ZYWordSprite : IxleVoMonoBehaviour {

    public override void _Awake()
    {
        base._Awake();
        if (AppConfig.Language == ELanguage.AR)
        {
            UISprite sprite = transform.GetComponent<UISprite>();
            if (sprite != null)
            {
                // Negates the current value rather than setting it, so a second flip would undo
                // the first.
                sprite.transform.localScale = new Vector3(- sprite.transform.localScale.x, sprite.transform.localScale.y, sprite.transform.localScale.z);
            }
        }

    }
}
