/// <summary>
/// Enumerators of levels id  
/// </summary>
public enum ZonesEnums
{
    /// <summary>
    /// WF is 0 and values follow declaration order up to PD at 14.
    /// </summary>
    WF,
    HR,
    LT,
    MA,
    TF,
    AC,
    CL,
    IS,
    UF,
    EW,
    AB,
    CO,
    RS,
    AP,
    PD,
}
