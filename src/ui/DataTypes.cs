namespace aldetor.ui
{
    /// <summary>
    /// Version of the SerializableData that a screen without own state returns from Serialize;
    /// DEFAULT is the version 1 the other screens write.
    /// </summary>
    public enum DataTypes
    {
        DEFAULT = 1,
    }
}
