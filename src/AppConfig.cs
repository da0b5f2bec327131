/// <summary>
/// Languages the game knows, and the current one, English by default.
/// </summary>
public enum ELanguage
{
    EN,
    ZH_CN,
    ZH_TW,
    KO,
    JA,
    AR,
    FR,
    RU,
    DE,
    TR,
    ES,
    PT,
    INA,
    VN,
    TH,
    IT,
    DU,
    PO,
    MA,
}

public class AppConfig
{
    public static ELanguage Language = ELanguage.EN;
}
