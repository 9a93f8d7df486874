namespace QuateviaCommon
{
    /// <summary>
    /// Farm types; the names are the suffixes of the settings keys (JednotkaFB, JednotkaCENT, ...).
    /// </summary>
    public enum TypFarmy
    {
        FB,
        SL,
        CENT
    }
}
