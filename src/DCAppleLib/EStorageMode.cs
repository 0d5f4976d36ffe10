namespace DCAppleLib
{
    /// <summary>
    /// How a value is stored.
    /// </summary>
    public enum EStorageMode : int
    {
        /// <summary>
        /// Numeric values are passed to IDCAppInfo.GetKeyValue through COM and must stay as they
        /// are.
        /// </summary>
        storeDefault = 0,
        storeRemove = 1,
        storeText = 2,
        storeCDATA = 3,
        storeAsFSPath = 4,
        storeXML = 5,
    }
}
