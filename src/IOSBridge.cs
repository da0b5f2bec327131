/*
 * Component whose _Awake override renames its GameObject to str_ObjName and publishes itself
 * through the static instance, which is null until then. The notification setup it calls has an
 * empty body.
 */
using LitJson;
using UnityEngine;

public class IOSBridge : IxleVoMonoBehaviour
{   
    public const string str_ObjName = "NativeIOSUnityBridge";
    private static IOSBridge m_instace;
    
    public IOSBridge()
    {
        
    }

    public override void _Awake()
    {
        base._Awake();
        gameObject.name = IOSBridge.str_ObjName;
        m_instace = this;

        this.initRemoteNotification();
    }
    
    public static IOSBridge instance { get { return m_instace; } }

    public void initRemoteNotification()
    {
        
    }
}
