namespace ObveNor
{
    /// <summary>
    /// Hooks that JsonHelper and XmlHelper call around serialization, so that an object can flatten
    /// its links before it is written and rebuild them after it is read.
    /// </summary>
    public interface ISerializable
    {
        void BeforeSerialization();
        void AfterSerialization();
        void AfterDeserialization();
    }
}
